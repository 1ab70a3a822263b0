// Stands in for the DinkToPdf package, which the registry does not serve. It holds only what
// App.xaml.cs uses: the converter is registered, and nothing in the project converts a document.
namespace DinkToPdf.Contracts
{
    public interface IConverter
    {
    }
}

namespace DinkToPdf
{
    using DinkToPdf.Contracts;

    public class PdfTools
    {
    }

    public class SynchronizedConverter : IConverter
    {
        public SynchronizedConverter(PdfTools tools)
        {
        }
    }
}
