/*
 * Checks and normalises the recipient address printed inside a configured watch zone of a PDF post
 * item. Validate calls ValidateAddress, which reads the zone text through the inherited
 * pdfManipulator and passes it through a fixed chain of clean-up steps. Most of these steps edit
 * one shared List<string> of lines in place, so their order matters. The destination is worked out
 * from the last two lines using database tables of local destinations, counties, countries and
 * cities, and postcodes are confirmed through HTTP lookups against the configured local and public
 * postcode services. On success the recipient, address text, postcode details and SSC parts are
 * stored on the item; on failure an error code and message are returned instead.
 */
using ElnoLix.BL.Loggers;
using ElnoLix.BL.Managers.Contracts;
using ElnoLix.BL.Model;
using ElnoLix.BL.Model.APIPostcodesModels;
using ElnoLix.CommonModels.Results;
using ElnoLix.DL;
using ElnoLix.DL.Entities;
using ElnoLix.Utilities.Enums;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElnoLix.BL.Managers.API.Validation
{
    public class AddressValidator : BasePdfValidator
    {
        private readonly IPostcodesCaller postcodesCaller;
        private readonly ISortaManager sortaManager;
        private readonly PAFAddressManager pafAddressManager;
        private readonly NLogLogger logger;
        /// <summary>
        /// Each alternative is anchored to the whole line, so only lines that are nothing but a
        /// date match, such as "3rd Mar 2021" or "03/03/21"; a date inside longer text is not
        /// removed by this pattern.
        /// </summary>
        private readonly string dateRegex = @"^(\d{1,2})(st|nd|rd|th)\s(January|Jan|February|Feb|March|Mar|April|Apr|May|June|Jun|July|Jul|August|Aug|September|Sept|October|Oct|November|Nov|December|Dec)\s([0-9]{2}|[0-9]{4})$|^((\d{2})[\/](\d{2})[\/](\d{2,4}))$";
        /// <summary>
        /// The pattern is not anchored, so it finds a postcode anywhere in a line, as in "Liverpool
        /// L2 3AT"; letters match in either case and the space between the two halves is optional.
        /// </summary>
        private readonly string UK_postcodeRegex = @"([Gg][Ii][Rr] 0[Aa]{2})|((([A-Za-z][0-9]{1,2})|(([A-Za-z][A-Ha-hJ-Yj-y][0-9]{1,2})|(([A-Za-z][0-9][A-Za-z])|([A-Za-z][A-Ha-hJ-Yj-y][0-9]?[A-Za-z]))))\s?[0-9][A-Za-z]{2})";
        /// <summary>
        /// Offset from the end of the list where RemoveCounty looks for a county: 2 means the line
        /// just above the last line.
        /// </summary>
        private readonly int countyDedicatedLine = 2;
        /// <summary>
        /// Fewest lines an address may have: GetDestinationCode returns null below this count and
        /// IsValidAddress rejects it.
        /// </summary>
        private readonly int minValidAddressLines = 3;
        /// <summary>
        /// Base URLs of the local and public postcode services, plus a format string whose {0}
        /// receives the postcode; all three are read from AppSettings when the validator is built
        /// and are null if the key is absent.
        /// </summary>
        private readonly string localPostcodes = System.Configuration.ConfigurationManager.AppSettings["LocalPostcodes"];
        private readonly string postcodes = System.Configuration.ConfigurationManager.AppSettings["Postcodes"];
        private readonly string postCodePath = System.Configuration.ConfigurationManager.AppSettings["PostCodePath"];

        /// <summary>
        /// Builds its own logger and service collaborators; DbContext comes from the base classes.
        /// </summary>
        public AddressValidator(PDF.IPDFActions manipulator) : base(manipulator)
        {
            logger = new NLogLogger("address-validator");
            postcodesCaller = new PostcodesCaller();
            sortaManager = new SortaManager();         
            pafAddressManager = new PAFAddressManager();
        }

        /// <summary>
        /// For unit test purpose to overcome existing mu for output dir name
        /// </summary>
        /// <param name="manipulator"></param>
        /// <param name="elnoLixContext"></param>
        public AddressValidator(PDF.IPDFActions manipulator, ElnoLixContext elnoLixContext, IPostcodesCaller postcodesCaller,
            ISortaManager sortaManager) : base(manipulator, elnoLixContext)
        {
            // Takes the supplied postcode caller and sort manager so lookups can be replaced,
            // while the PAF manager is still created here.
            this.postcodesCaller = postcodesCaller;
            this.sortaManager = sortaManager;
            logger = new NLogLogger("address-validator");
            pafAddressManager = new PAFAddressManager();
        }

        /// <summary>
        /// An empty PostItemError means success; PostItemAddressInfo is attached to documentInfo
        /// only after ValidateAddress passes, so it is left unchanged on failure.
        /// </summary>
        public override PostItemError Validate(PostItemProcessInfo documentInfo)
        {
            PostItemError error = new PostItemError();

            if (!ValidateAddress(
                documentInfo.FilePath,
                documentInfo.PAFAddressChecker,
                documentInfo.InternationalPost,
                documentInfo.Envelope.AddressConfiguration,
                documentInfo.IsAddressLocked,
                documentInfo.IsEasyMailer,             
                out string address,
                out string recipient,
                out PostCodes postCode,
                out DestinationCode? destinationCode,
                out string sscResidue,
                out string sscDirect,
                out List<string> lines,
                out bool pafAddressValidation,
                out string resultError))

            {                
                // The international-postage message is compared case-insensitively with its own
                // text to pick code 16; every other failure message gets the address code 10.
                error.ErrorCode = resultError.ToLower() == "International postage not allowed".ToLower() ? 16 : 10 /*address error*/;
                error.ErrorDescription = resultError;
                return error;
            }

            PostItemAddressInfo info = new PostItemAddressInfo()
            {
                Address = address,
                Recipient = recipient,
                PostCode = postCode,
                SSCResidue = sscResidue,
                SSCDirect = sscDirect,
                DestinationCode = destinationCode,
                AddressLines = lines,
                PAFAddressValidation = pafAddressValidation
            };

            documentInfo.PostItemAddressInfo = info;

            return error;
        }

        /// <summary>
        /// Returns false with a message in error at the first failing step, which is why every out
        /// value is set up front. The steps run in this order: read the zone text, trim it after
        /// the last confirmed postcode, split and clean the lines, detect the destination, and
        /// reject abroad items when that is not allowed. It then strips dots and counties,
        /// optionally corrects the lines through PAF, checks the line count, and finally splits off
        /// the recipient and looks up the postcode.
        /// </summary>
        private bool ValidateAddress(string path, bool pafAddressChecker, bool? internationalPost, AddressConfigurationModel addressConfiguration,
            bool isAddressLocked, bool isEasyMailer, out string address, out string recipient, out PostCodes postCode, out DestinationCode? destinationCode, out string sscResidue, out string sscDirect,
            out List<string> lines, out bool pafAddressValidation, out string error)
        {
            float x = addressConfiguration.WatchZoneX;
            float y = addressConfiguration.WatchZoneY;
            float w = addressConfiguration.WatchZoneWidth;
            float h = addressConfiguration.WatchZoneHeight;

            address = string.Empty;
            recipient = string.Empty;
            postCode = new PostCodes();
            sscResidue = null;
            sscDirect = null;
            error = string.Empty;
            destinationCode = null;
            lines = new List<string>();
            pafAddressValidation = false;

            string foundAddress = pdfManipulator.GetAddressBox(path, x, y, w, h, isEasyMailer);
            // A zone that yields only a bare newline counts as empty.
            if (string.IsNullOrEmpty(foundAddress) || foundAddress == Environment.NewLine)
            {
                error = "An address cannot be found in the correct area";
                return false;
            }

            // cleanup address after postcode
            foundAddress = CleanAfterPostCode(foundAddress);

            // Carriage returns are dropped before splitting on \n, so both line-ending styles give
            // the same lines; whitespace-only lines are then removed.
            lines = foundAddress.Replace("\r", string.Empty).Split('\n').ToList();
            lines.RemoveAll(l => string.IsNullOrEmpty(l.Trim()));

            if (!lines.Any())
            {
                error = "An address cannot be found in the correct area";
                return false;
            }

            // Whitespace is collapsed before duplicates are removed, so "1  High St" and "1 High
            // St" merge into one line; the Distinct comparison is case-sensitive.
            RemoveMultipleWhiteSpace(lines);
            RemoveDates(lines);
            lines = RemoveDuplicate(lines);

            // RemoveDates blanks date lines instead of deleting them, so they are dropped here.
            lines.RemoveAll(l => string.IsNullOrEmpty(l.Trim()));

            lines.RemoveAll(l => l.ToLower().Contains("office hours") || l.ToLower().Contains("opening hours"));

            // This may delete the last line when it names a local destination, so it runs before
            // the county and postcode steps that read the final lines.
            destinationCode = GetDestinationCode(lines, internationalPost);

            // A null internationalPost counts as not allowed; only an explicit true lets EU or
            // international items through.
            if (internationalPost != true && (destinationCode == DestinationCode.International || destinationCode == DestinationCode.Eu))
            {
                error = "International postage not allowed";
                return false;
            }

            RemoveDots(lines);

            SplitCountyAndPostCode(lines);

            RemoveCounty(lines);

            lines.RemoveAll(l => string.IsNullOrEmpty(l.Trim()));

            if (!lines.Any())
            {
                error = "An address cannot be found in the correct area";
                return false;
            }

            // PAF is consulted only when it is enabled and the destination is not EU or
            // international, so an undetected (null) destination is still checked.
            if (pafAddressChecker && destinationCode != DestinationCode.International && destinationCode != DestinationCode.Eu)
            {
                var result = pafAddressManager.Check<LoqateCleanseResultModel>(lines);
                if (result.IsCallSuccess)
                {
                    var item = result.Model.Items.First();

                    // On a match the lines are rebuilt as the original recipient line followed by
                    // each non-empty PAF field in order, ending with post town and postcode; this
                    // replacement happens before the line-count check.
                    if (item.Outcome != AddressVerifyType.NoMatch.ToString())
                    {
                        List<string> newAddressLines = new List<string>();
                        newAddressLines.Add(lines[0]);
                        AddAddressLine(item.Line1, newAddressLines);
                        AddAddressLine(item.Line2, newAddressLines);
                        AddAddressLine(item.Line3, newAddressLines);
                        AddAddressLine(item.Line4, newAddressLines);
                        AddAddressLine(item.Line5, newAddressLines);
                        AddAddressLine(item.PostTown, newAddressLines);
                        AddAddressLine(item.Postcode, newAddressLines);
                        lines = newAddressLines;
                    }
                    else
                    {
                        // pafAddressValidation is set when PAF reports no match or the call fails,
                        // and the extracted lines are kept unchanged.
                        pafAddressValidation = true;
                    }
                }
                else
                {
                    pafAddressValidation = true;
                }
            }

            if (IsValidAddress(lines))
            {
                if (!isAddressLocked)
                {
                    // Deletes the found text from page 1 within the zone only for unlocked
                    // addresses; foundAddress is the trimmed text from CleanAfterPostCode, not the
                    // raw zone text.
                    pdfManipulator.DeleteTextFromPage(path, 1, foundAddress, x, y, w, h, true);
                }

                // Recipient and address are built before getPostCode runs, so the normalised
                // postcode it writes back into lines appears in the returned lines but not in the
                // address string.
                recipient = GetRecipient(lines);
                address = GetAddressWithoutRecipient(lines);

                // destinationCode is passed by ref and becomes Local when the lookup succeeds.
                postCode = getPostCode(lines, ref destinationCode);

                // SSC parts are fetched only when the public postcode base URL is configured,
                // using the outward code of the looked-up postcode.
                if (postcodes != null)
                {
                    sortaManager.GetSSCParts(postCode.Outcode, out sscResidue, out sscDirect);
                }
            }
            else
            {
                error = "Invalid number of address lines";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the last UK-looking postcode in the text and, only when the public service accepts
        /// it, cuts everything after it plus one character. For example, "Leeds LS1 4AB\r\nRef 9"
        /// gives index 6 + length 7 + 1 = 14, which keeps "Leeds LS1 4AB\r". With no match or a
        /// rejected postcode the text is returned unchanged.
        /// </summary>
        private string CleanAfterPostCode(string foundAddress)
        {
            var matches = Regex.Matches(foundAddress, UK_postcodeRegex);
            if (matches.Count > 0)
            {
                var lastPostcodeItem = matches.Cast<Match>().Last();
                string postCodeUrl = string.Format(postCodePath, lastPostcodeItem.Value);
                string url = postcodes + postCodeUrl;
                APIPostcodesResponse response = postcodesCaller.GetPostCodeDetails(url);
                if (response.IsSuccessStatusCode)
                {
                    var last = foundAddress.LastIndexOf(lastPostcodeItem.Value) + lastPostcodeItem.Value.Length + 1;
                    if (foundAddress.Length > last)
                    {
                        foundAddress = foundAddress.Remove(last);
                    }
                }
            }

            return foundAddress;
        }

        /// <summary>
        /// Skips null or empty PAF fields so that blank parts add no empty lines.
        /// </summary>
        private static void AddAddressLine(string item, List<string> newAddressLines)
        {
            if (!string.IsNullOrEmpty(item))
            {
                newAddressLines.Add(item);
            }
        }

        /// <summary>
        /// For EU and international items the last line is returned as the postcode without any
        /// lookup. Otherwise the first line matching the UK pattern is sent to the local service,
        /// then to the public one. On success the matched line is overwritten with the service's
        /// postcode and destinationCode becomes Local; on failure a PostCodes with a null Postcode
        /// is returned.
        /// </summary>
        private PostCodes getPostCode(List<string> lines, ref DestinationCode? destinationCode)
        {
            string postCode = lines.LastOrDefault().ToString();
            if (destinationCode == DestinationCode.Eu || destinationCode == DestinationCode.International)
            {
                return new PostCodes()
                {
                    Postcode = postCode
                };
            }

            int index;

            // Let's look at each lines
            for (index = 0; index < lines.Count(); index++)
            {
                if (Regex.IsMatch(lines[index], UK_postcodeRegex))
                {
                    postCode = lines[index];
                    break;
                }
            }

            string postCodeUrl = string.Format(postCodePath, postCode);
            string url = localPostcodes + postCodeUrl;
            logger.LogInfo("Getting postocode data. URL: " + url);
            APIPostcodesResponse response = postcodesCaller.GetPostCodeDetails(url);
            // A Status of -1 is the only result that falls back to the public service; any other
            // failure goes straight to the null-postcode result.
            if (response.Status == -1)
            {
                logger.LogInfo("Postcode not found in local repository... Geting from public repository. Postcode: " + postCode);
                url = postcodes + postCodeUrl;
                logger.LogInfo("Getting postocode data. URL: " + url);
                response = postcodesCaller.GetPostCodeDetails(url);
            }

            if (!response.IsSuccessStatusCode)
            {
                return new PostCodes()
                {
                    Postcode = null
                };
            }

            destinationCode = DestinationCode.Local;
            // Writes back into the caller's list, so both RemoveCounty and ValidateAddress see the
            // service's form of the postcode.
            lines[index] = response.PostCodes.Postcode;
            return response.PostCodes;
        }

        /// <summary>
        /// Joins every line after the first, each followed by Environment.NewLine, so
        /// ["Recipient","1 High St","Leeds"] gives "1 High St" and "Leeds" each ending in a
        /// newline.
        /// </summary>
        private string GetAddressWithoutRecipient(List<string> lines)
        {
            var address = string.Empty;
            for (int i = 1; i < lines.Count; i++)
            {
                address += lines[i] + Environment.NewLine;
            }

            return address;
        }

        private string GetRecipient(List<string> lines)
        {
            return lines.First().ToString();
        }

        /// <summary>
        /// Checks run in order and the first hit wins. A local destination name on the last line
        /// returns Local and removes that line; a UK postcode or county in either of the last two
        /// lines also returns Local. Next comes an exact non-deleted country name (Eu when Class is
        /// "EUR", else International), then a country found inside either line, then a city by name
        /// or ASCII name whose country decides. Fewer than three lines, or nothing found, gives
        /// null.
        /// </summary>
        private DestinationCode? GetDestinationCode(List<string> lines, bool? internationalPost)
        {
            if (lines.Count < minValidAddressLines)
                return null;

            var index = lines.Count - 1;
            var destinationNameLastLine = lines[index];

            LocalDestination localDestination = DbContext.LocalDestinations.FirstOrDefault(
                l => l.Name == destinationNameLastLine);
            if (localDestination != null)
            {
                // remove line
                lines.RemoveAt(index);
                return DestinationCode.Local;
            }

            // with post code still in the line like Liverpool   L2 3AT.
            if (LineContainsPostCode(destinationNameLastLine))
            {
                return DestinationCode.Local;
            }

            var destinationNameSecond = lines[index - 1];
            if (LineContainsPostCode(destinationNameSecond))
            {
                return DestinationCode.Local;
            }

            var foundCounty = DbContext.UkCounties.FirstOrDefault(c => c.Name == destinationNameLastLine || c.Name == destinationNameSecond);
            if (foundCounty != null)
            {
                return DestinationCode.Local;
            }
            var country = DbContext.Countries
                .Where(x => !x.IsDeleted)
                .FirstOrDefault(c => c.Name == destinationNameLastLine || c.Name == destinationNameSecond);
            if (country != null)
            {
                if (country.Class == "EUR")
                {
                    return DestinationCode.Eu;
                }
                return DestinationCode.International;
            }

            var lastDestinationCode = SplitCountryAndGetDestinationCode(destinationNameLastLine);
            if (lastDestinationCode != null)
            {
                return lastDestinationCode;
            }

            var secondDestinationCode = SplitCountryAndGetDestinationCode(destinationNameSecond);
            if (secondDestinationCode != null)
            {
                return secondDestinationCode;
            }

            var foundCity = DbContext.Cities.FirstOrDefault(c => c.Name == destinationNameLastLine || c.Name == destinationNameSecond || c.NameAscii == destinationNameLastLine || c.NameAscii == destinationNameSecond);
            country = foundCity?.Country;
            if (foundCity != null && country != null)
            {
                if (country.Class == "EUR")
                {
                    return DestinationCode.Eu;
                }
                return DestinationCode.International;
            }

            // lastDestinationCode is always null at this point, so an unrecognised destination
            // yields null.
            return lastDestinationCode;
        }

        private bool LineContainsPostCode(string line)
        {
            if (Regex.IsMatch(line, UK_postcodeRegex))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits on commas if any are present, else on hyphens, else on spaces, then tests every
        /// run of consecutive tokens against non-deleted countries, one query per run. "Paris
        /// France" tries "Paris", then "Paris France", then "France". Take past the end yields a
        /// shorter run, so some runs are queried twice.
        /// </summary>
        private DestinationCode? SplitCountryAndGetDestinationCode(string line)
        {
            string[] arr = line.Contains(',') ? line.Split(',') : line.Contains('-') ? line.Split('-') : line.Split(' ');

            var arrLength = arr.Count();

            for (int i = 0; i < arrLength; i++)
            {
                for (int j = 1; j <= arrLength; j++)
                {
                    var countryName = string.Join(" ", arr.Skip(i).Take(j)).Trim();
                    var country = DbContext.Countries
                        .Where(x => !x.IsDeleted)
                        .FirstOrDefault(c => c.Name == countryName);
                    if (country != null)
                    {
                        if (country.Class == "EUR")
                        {
                            return DestinationCode.Eu;
                        }
                        return DestinationCode.International;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the second-to-last line if it is a UK county; lists under two lines are left
        /// alone. Otherwise it calls getPostCode, which may rewrite the postcode line and call the
        /// services. When that result has neither incode nor outcode, the last line is checked for
        /// a county instead.
        /// </summary>
        private void RemoveCounty(List<string> lines)
        {
            string countyName;
            int index = lines.Count - countyDedicatedLine;
            if (index < 0)
            {
                return;
            }

            countyName = lines[index].Trim();
            var county = DbContext.UkCounties.FirstOrDefault(c => c.Name == countyName);
            if (county != null)
            {
                lines.RemoveAt(index);
            }
            else
            {
                DestinationCode? destinationCode = null;
                var postcode = getPostCode(lines, ref destinationCode);
                if (postcode != null && string.IsNullOrWhiteSpace(postcode.Incode) && string.IsNullOrWhiteSpace(postcode.Outcode))
                {
                    var nextIndex = index + 1;
                    if (nextIndex < lines.Count())
                    {
                        countyName = lines[nextIndex].Trim();
                        county = DbContext.UkCounties.FirstOrDefault(c => c.Name == countyName);
                        if (county != null)
                        {
                            lines.RemoveAt(nextIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a line of words followed by a postcode into the words and a new postcode line
        /// inserted below, so "West Yorkshire LS1 4AB" becomes "West Yorkshire " and "LS1 4AB".
        /// Text before the words is kept and text after the postcode is dropped. The trailing space
        /// remains, and RemoveCounty trims it before its lookup.
        /// </summary>
        private void SplitCountyAndPostCode(List<string> lines)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                Match m = Regex.Match(lines[i], @"(?'countyName'([a-zA-Z]+?\s+)+)(?'postcode'" + UK_postcodeRegex + ")");
                if (m.Success)
                {
                    var line = lines[i];
                    var countyName = m.Groups["countyName"].Value;
                    lines[i] = line.Substring(0, m.Index) + countyName;
                    var postCode = m.Groups["postcode"].Value;
                    lines.Insert(i + 1, postCode);
                }
            }
        }

        private List<string> RemoveDuplicate(List<string> lines)
        {
            var distinctLines = lines.Distinct().ToList();
            return distinctLines;
        }

        /// <summary>
        /// Blanks lines that are wholly a date, first through dateRegex and then through
        /// DateTime.TryParse under the current culture; blanked lines stay in the list until the
        /// next blank-line pass.
        /// </summary>
        private void RemoveDates(List<string> lines)
        {
            DateTime date;
            for (int i = 0; i < lines.Count; i++)
            {
                lines[i] = Regex.Replace(lines[i], dateRegex, string.Empty);
                if (DateTime.TryParse(lines[i].Trim(), out date))
                {
                    lines[i] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Starts at index 1 so the recipient line keeps its dots; "St. Mary's Rd." becomes "St
        /// Mary's Rd".
        /// </summary>
        private void RemoveDots(List<string> lines)
        {
            for (int i = 1; i < lines.Count; i++)
            {
                lines[i] = lines[i].Replace(".", string.Empty);
            }
        }

        /// <summary>
        /// Trims each line and collapses any run of whitespace, tabs included, into a single space.
        /// </summary>
        private void RemoveMultipleWhiteSpace(List<string> lines)
        {
            for (int i = 0; i < lines.Count; i++)
            {                
                lines[i] = Regex.Replace(lines[i].Trim(), @"\s+", " ");
            }
        }

        /// <summary>
        /// Only the count is checked: any three or more lines pass, whatever they contain.
        /// </summary>
        private bool IsValidAddress(List<string> lines)
        {
            if (lines.Count < minValidAddressLines)
            {
                return false;
            }

            return true;
        }
    }
}
