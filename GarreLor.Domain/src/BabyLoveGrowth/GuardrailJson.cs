using System.Text.Json;

namespace GarreLor.Domain.BabyLoveGrowth;

/// <summary>JSON settings of the stored guardrail documents.</summary>
public static class GuardrailJson
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
}
