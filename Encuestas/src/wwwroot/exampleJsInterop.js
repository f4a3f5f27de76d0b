// Módulo que ExampleJsInterop importa: muestra un prompt del navegador y devuelve lo que se escribe.
export function showPrompt(message) {
    return prompt(message, '');
}
