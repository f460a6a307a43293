#pragma warning disable 1591

global using global::System;
global using global::System.Collections.Generic;
global using global::System.Linq;
global using global::System.Net.Http;
global using global::System.Net.Http.Json;
global using global::Microsoft.AspNetCore.Components;
global using global::Microsoft.AspNetCore.Components.Forms;
global using global::Microsoft.AspNetCore.Components.Routing;
global using global::Microsoft.AspNetCore.Components.Web;
global using static global::Microsoft.AspNetCore.Components.Web.RenderMode;
global using global::Microsoft.AspNetCore.Components.Web.Virtualization;
global using global::Microsoft.JSInterop;
global using GarreLor.App.Shared;
global using GarreLor.App.Shared.Layout;
global using GarreLor.App.Shared.Services;
global using global::GarreLor.Shared.Localization;
// Usings of GarreLor.App.Shared.Models, GarreLor.Shared.Security and static Services.FormFactor/Platform
// were dropped: those namespaces and types exist nowhere and nothing needs them.
