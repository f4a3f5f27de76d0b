/*
 * Declares dPrincipal, a callback that receives an IPrincipal and returns nothing.
 */
using SYSATIX.Shared.Clases.Helpers.Entorno;
using SYSATIX.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Encuestas;

namespace SYSATIX.Shared.Clases.Tipos.Entorno;

public delegate void dPrincipal(IPrincipal principal);
