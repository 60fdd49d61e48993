// Plain stand-in for Windows' WinRT interop class (System.Runtime.WindowsRuntime), which exists only on Windows.
// It has no AsTask: MicrosoftPdfOcr finds none and, with no Windows.Media.Ocr here, says why it is unavailable.
namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
    }
}
