/*
 * Declares project-wide global usings for HTTP, JSON, Blazor components, forms, JS interop and the
 * survey classes, and defines an empty marker attribute that applies only to classes.
 */
global using System;
global using System.Net.Http;
global using System.Net.Http.Json;
global using System.Threading.Tasks;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.JSInterop;
global using Encuestas.Clases;

namespace Microsoft.Extensions.Validation.Embedded
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    internal sealed class ValidatableTypeAttribute : System.Attribute
    {
        public ValidatableTypeAttribute()
        {
        }
    }
}
