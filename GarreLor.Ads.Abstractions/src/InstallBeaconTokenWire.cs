using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;

namespace GarreLor.Ads.Abstractions;

/// <summary>
/// Wire constants for the install-beacon token: a device-minted token sent with each impression so the API can tell which device is being shown an ad right now, and require that proof before trusting a claimed campaign.
/// </summary>
public static class InstallBeaconTokenWire
{
    /// <summary>
    /// The request header a client sends to assert "the device that just minted this is the device raising this impression".
    /// </summary>
    public const string HeaderName = "X-GarreLor-Impression-Install";

    /// <summary>Relative API path the client POSTs to in order to mint the token.</summary>
    public const string MintRelativeUrl = "/api/revenueshare/impressions/install-token";
}
