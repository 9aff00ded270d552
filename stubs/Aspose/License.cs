// Stand-in for the Aspose licence classes: no licence can be validated here, so every
// SetLicense refuses.
using System;
using System.IO;

namespace Aspose.Pdf
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The license is not valid.");
        }
    }
}

namespace Aspose.Words
{
    public class License : Aspose.Pdf.License
    {
    }
}

namespace Aspose.Cells
{
    public class License : Aspose.Pdf.License
    {
    }
}

namespace Aspose.Slides
{
    public class License : Aspose.Pdf.License
    {
    }
}
