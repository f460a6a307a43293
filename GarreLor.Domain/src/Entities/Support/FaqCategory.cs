/*
 * Groups FAQs under a slug and a name. It has optional German name and description fields, an icon
 * name, a display order, a hidden flag and the list of its FAQs, which starts empty on a new
 * instance.
 */
using System.Collections.Generic;

namespace GarreLor.Domain.Entities.Support;

public class FaqCategory : BaseEntity
{
    public string Slug { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NameDe { get; set; }
    public string Description { get; set; }
    public string DescriptionDe { get; set; }
    public string IconName { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsHidden { get; set; }
    public bool IsE2eTest { get; set; }
    public ICollection<Faq> Faqs { get; set; } = new List<Faq>();
}
