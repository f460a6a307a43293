/*
 * Holds the current reader settings, with an OnChanged event, asynchronous initialization and an
 * asynchronous setter.
 */
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

public interface IReaderSettingsService
{
    ReaderSettingsDto Current { get; }
    event Action? OnChanged;
    Task InitializeAsync();
    Task SetAsync(ReaderSettingsDto settings);
}
