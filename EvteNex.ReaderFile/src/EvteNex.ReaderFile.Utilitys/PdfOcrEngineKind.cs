namespace EvteNex.ReaderFile.Utilitys
{
    /// <summary>
    /// PDF 纯图扫描件 OCR 引擎
    /// </summary>
    public enum PdfOcrEngineKind
    {
        /// <summary>Tesseract 引擎</summary>
        Tesseract = 0,
        /// <summary>系统自带的 OCR 引擎</summary>
        Microsoft,
        /// <summary>PaddleOCR 引擎</summary>
        PpOcr,
        /// <summary>PaddleOCR 6 引擎</summary>
        PpOcr6,

        /// <summary>PaddleOCR 6 引擎的精简模型</summary>
        PpOcr6Tiny,
    }
}
