// Helpers of the send-pipeline tests on top of BlTest: a poster with a priced package, the global
// configuration row, PDFs made with ElnoLix.PDF, and the address services stand-in on 127.0.0.1.
using System;
using System.IO;
using ElnoLix.DL.Entities;
using ElnoLix.PDF;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ElnoLix.BL.Tests.Send
{
    public abstract class SendTest : BlTest
    {
        protected static readonly PdfManipulator Pdfs = new PdfManipulator();

        /// <summary>A user allowed everything, in an organisation on a package whose prices `spec` sets.</summary>
        protected UserProfile Poster(Action<PackageSpec> spec = null, string accountNumber = "AC1", string email = "ann@acme.test")
        {
            var permission = new Permission { CreatedDate = DateTime.UtcNow, FastTracking = true, Mono = true, Colour = true, FirstClass = true, SecondClass = true, InternationalPost = true, InboundPost = true };
            var packageSpec = new PackageSpec { RunningSubmissions = 1 };
            spec?.Invoke(packageSpec);
            var package = Save(new Package { Name = "Pro", PackageSpec = packageSpec, Permission = permission, CreatedDate = DateTime.UtcNow });
            var organization = AddOrganisation(accountNumber, o => { o.PackageId = package.Id; o.IsFastTrackingEnabled = true; });
            return AddUser(organization, email, u => u.Permission = permission);
        }

        protected ElnoLix.DL.Entities.Configuration Config(Action<Configuration> set = null) => Save(new ElnoLix.DL.Entities.Configuration
        {
            MaxNumberOfSheetSimplex = 10, MaxNumberOfSheetDuplex = 10, SheetWeightA4 = 5, VAT = 20, PostTrayMaxDaysHeld = 20,
            EarlyCutOffTime = new TimeSpan(12, 0, 0), MidCutOffTime = new TimeSpan(14, 0, 0), LateCutOffTime = new TimeSpan(16, 0, 0),
            FastTrackingCutOffTime = new TimeSpan(23, 59, 0), RoyalMailPickUpTime = new TimeSpan(9, 0, 0), CreatedDate = DateTime.UtcNow,
            Holiday1 = new DateTime(2000, 12, 25), Holiday2 = new DateTime(2000, 12, 26), Holiday3 = new DateTime(2000, 1, 1), Holiday4 = new DateTime(2000, 1, 1),
            Holiday5 = new DateTime(2000, 1, 1), Holiday6 = new DateTime(2000, 1, 1), Holiday7 = new DateTime(2000, 1, 1), Holiday8 = new DateTime(2000, 1, 1)
        }, set);

        /// <summary>A new A4 PDF, one page per text, each written at 20, 20 mm of its page (null: a blank page).</summary>
        protected static string Pdf(params string[] pageTexts)
        {
            var path = Path.Combine(Root, Guid.NewGuid() + ".pdf");
            using (var document = new PdfDocument())
            {
                foreach (var _ in pageTexts) { var page = document.AddPage(); page.Width = XUnit.FromPoint(595); page.Height = XUnit.FromPoint(842); }
                document.Save(path);
            }
            for (int i = 0; i < pageTexts.Length; i++)
                if (pageTexts[i] != null) Pdfs.AddText(path, i + 1, pageTexts[i], "Arial", 10, 0, "#000000", 20m, 20m, false);
            return path;
        }

        protected static string Text(string path, int page = 1) => Pdfs.GetBox(path, page, 0, 0, 210, 297);

        /// <summary>
        /// The address services stand-in (stubs/AddressServices) on a free 127.0.0.1 port with these addresses; the postcode,
        /// Loqate and Elasticsearch settings point at it.
        /// </summary>
        protected static AddressServices.Server Addresses(params AddressServices.Address[] addresses)
        {
            var file = Path.Combine(Root, Guid.NewGuid() + ".json");
            File.WriteAllText(file, JsonConvert.SerializeObject(addresses));
            var server = new AddressServices.Server(file, FreePort());
            server.Start();
            foreach (var key in new[] { "LocalPostcodes", "Postcodes", "ElasticSearchUrl" })
                SetAppSetting(key, server.Url);
            SetAppSetting("LoqateCleanseAPIURL", server.Url + "loqate");
            return server;
        }
    }
}
