using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Encuestas
{
    /// <summary>
    /// Wraps a JavaScript module loaded lazily, so the import happens only on the first call that
    /// needs it.
    /// </summary>
    public class ExampleJsInterop : IAsyncDisposable
    {
        // This method will import a JavaScript file 
        // into each component that injects this service.
        private readonly Lazy<Task<IJSObjectReference>> moduleTask;

        public ExampleJsInterop(IJSRuntime jsRuntime)
        {
            // The import runs once per instance; later calls await the same task.
            moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Encuestas/exampleJsInterop.js").AsTask());
        }

        public async ValueTask<string> Prompt(string message)
        {
            var module = await moduleTask.Value;
           
            return await module.InvokeAsync<string>("showPrompt", message);
        }
       

        // This method will dispose of the JavaScript 
        // file when this service is disposed
        public async ValueTask DisposeAsync()
        {
            // If no call ever loaded the module, nothing was imported and there is nothing to
            // dispose.
            if (moduleTask.IsValueCreated)
            {
                var module = await moduleTask.Value;
                await module.DisposeAsync();
            }
        }
    }
}
