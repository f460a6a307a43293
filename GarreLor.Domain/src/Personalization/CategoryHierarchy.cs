/*
 * Spreads each leaf category's affinity up its parent chain, multiplying by parentFactor at each
 * level, and sums all credit per category.
 */
namespace GarreLor.Domain.Personalization;

public static class CategoryHierarchy
{
    public static Dictionary<int, double> RollUp(
        IReadOnlyDictionary<int, double> leafAffinity,
        IReadOnlyDictionary<int, int?> parents,
        double parentFactor = 0.5)
    {
        var rolled = new Dictionary<int, double>();

        foreach (var (categoryId, affinity) in leafAffinity)
        {
            var current = categoryId;
            var credit = affinity;
            var guard = 0;

            while (true)
            {
                // Summing lets two leaves that share a parent add their credit together. For
                // example, a leaf at 0.8 with a parent and a grandparent adds 0.8, 0.4 and 0.2.
                rolled[current] = rolled.GetValueOrDefault(current) + credit;

                if (!parents.TryGetValue(current, out var parent) || parent is null)
                {
                    break;
                }

                current = parent.Value;
                credit *= parentFactor;

                // Stops after 16 parent steps so that a cycle in parents cannot loop forever.
                if (++guard > 16)
                {
                    break;
                }
            }
        }

        return rolled;
    }
}
