/*
 * Declares an enum with two content disposition choices.
 */
namespace GarreLor.Domain.Entities;

public enum ContentDispositionChoice
{
    /// <summary>
    /// Value zero, the default of any unset field.
    /// </summary>
    KeepPublic,

    UnpublishAndAnonymise,
}
