namespace GarreLor.Domain.Entities.Finance;

/// <summary>Payment state of a supplier invoice.</summary>
public enum InvoiceStatus
{
}
