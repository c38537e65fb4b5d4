using System.IO;
using System.Windows;
using System.Windows.Documents;


namespace PeltaFen.OnlineConsultant
{
    static class FlowDocumentExtension
    {
        /// <summary>
        /// Метод принимает документ, файл документа в формате Rtf и загружает его на форму.
        /// </summary>
        /// <param name="document"> документ</param>
        /// <param name="flowDocumentBytes"> файл документа в формате Rtf</param>
        public static void LoadFromRtfFormat(this FlowDocument document, byte[] flowDocumentBytes)
        {
            // Passes the RTF data format, so the bytes must be RTF or loading throws.
            LoadDocumentContentFromArray(document, flowDocumentBytes, DataFormats.Rtf);
        }

        /// <summary>
        /// Загружает содержимое из массива байтов, заменяя всё текущее содержимое документа.
        /// </summary>
        /// <param name="document">документ</param>
        /// <param name="flowDocumentBytes"> файл документа в формате rtf</param>
        /// <param name="dataFormat"> формат документа</param>
        private static void LoadDocumentContentFromArray(FlowDocument document, byte[] flowDocumentBytes, string dataFormat)
        {
            // The range spans the whole document, so loading replaces all existing content.
            var textRange = new TextRange(document.ContentStart, document.ContentEnd);

            // A null array throws here, before anything is loaded.
            using (var memoryStream = new MemoryStream(flowDocumentBytes))
            {
                textRange.Load(memoryStream, dataFormat);
            }
        }
    }
}
