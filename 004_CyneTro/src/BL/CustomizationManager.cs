/*
 * Reads and maintains Customization.ini, made of "key = value" lines whose keys look like
 * "postbox|email|setting", so each postbox folder of a user has its own zone values. Adding a
 * folder appends a block of defaults, renaming rewrites the matching lines with the new name, and
 * removing drops them. Each rewrite gets the keys of the old folder name from CusSetting, then
 * walks the raw file lines and writes the whole file back. Errors are logged and shown in a
 * message box instead of being thrown.
 */
using ElnoLix.CommonModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTro.BL
{
    class CustomizationManager : BaseManager
    {
        /// <summary>
        /// In installed mode the file lives under Setting.DataDirectory; otherwise it sits next to
        /// the executable.
        /// </summary>
        private readonly string IniFilePath = Setting.InstalledMode ? Path.Combine(Setting.DataDirectory, "Data", "Customization.ini") : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Customization.ini");

        public CustomizationManager(): base(typeof(CustomizationManager))
        {
        }

        /// <summary>
        /// Parsed fresh from the file on every read. Lines that are empty or contain '#' anywhere
        /// are skipped, and the rest are split on '='. Example: "A|b@c|WatchZone_X = 12" gives key
        /// "A|b@c|WatchZone_X" and value "12". A value holds only the text between the first and
        /// second '='. A line without '=', or a repeated key, throws; the catch reports it and the
        /// settings read up to that point are returned.
        /// </summary>
        public Dictionary<string,string> CusSetting
        {
            get
            {
                Dictionary<string, string> settings = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(IniFilePath))
                    {
                        var lines = File.ReadAllLines(IniFilePath);
                        foreach (string line in lines)
                        {
                            if (!string.IsNullOrEmpty(line) && !line.Contains('#'))
                            {
                                string[] keyValue = line.Split('=');
                                settings.Add(keyValue[0].Trim(), keyValue[1].Trim());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = string.Format("The customisation of app has been failed due to: {0}", ex.Message);

                    logger.Error(message, ex);
                    ShowMessage(message);
                }
                return settings;

            }
        }

        /// <summary>
        /// Appends only when the file already exists; if it is missing, nothing is created or
        /// written.
        /// </summary>
        public void AddKeyValuesForNewPostboxFolder(string postbox, string email)
        {
            try
            {
                if (File.Exists(IniFilePath))
                {
                    File.AppendAllLines(IniFilePath, CreateKeyValues(postbox, email));
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("The customisation of app has been failed due to: {0}", ex.Message);

                logger.Error(string.Format("{0} {1}", string.Format("Postbox: {0}, Email: {1}. {2}", postbox, email, "The customisation of app has been failed due to: {0}"), ex.Message), ex);
                ShowMessage(message);
            }
        }

        /// <summary>
        /// Keys are matched against Identity.CurrentUserEmail, not the email argument, which is
        /// only used in the log text.
        /// </summary>
        public void EditKeyValuesForOldPostboxFolder(string newname, string oldname, string email)
        {
            try
            {
                if (File.Exists(IniFilePath))
                {
                    List<string> newlines = new List<string>();
                    // customizedKeys is a lazy query, so each Contains call in the loop reads and
                    // parses the file again through CusSetting.
                    IEnumerable<string> customizedKeys = CusSetting.Where(x => GetRelatedCustomizationKeys(x.Key, oldname, Identity.CurrentUserEmail)).Select(x => x.Key.Trim().ToUpper());
                    List<string> fullLines = File.ReadAllLines(IniFilePath).ToList();

                    foreach (var aLine in fullLines)
                    {
                        var splitLine = aLine.Split('=');
                        // Split always returns at least one element, so blank lines and '#'
                        // separator lines fall through here and are kept unchanged.
                        if ((splitLine[0] == null) || string.IsNullOrEmpty(splitLine[0]) || !customizedKeys.Contains(splitLine[0].Trim().ToUpper()))
                        {
                            newlines.Add(aLine);
                            continue;
                        }
                        else
                        {
                            // Replace is case-sensitive and swaps every occurrence of oldname in
                            // the line, while the key match above ignores case. Example: renaming
                            // Box to Mail turns "Box|a@b|WatchZone_X = 12" into
                            // "Mail|a@b|WatchZone_X = 12".
                            newlines.Add(aLine.Replace(oldname, newname));
                        }
                    }
                    File.WriteAllLines(IniFilePath, newlines);

                }
            }
            catch (Exception ex)
            {
                string message = string.Format("The customisation of app has been failed due to: {0}", ex.Message);

                logger.Error(string.Format("{0} {1}", string.Format("New name: {0}, Old name: {1}, Email: {2}. {3}", newname, oldname, email, "The customisation of app has been failed due to: {0}"), ex.Message), ex);
                ShowMessage(message);
            }
        }

        /// <summary>
        /// Uses the same key matching as the rename. Matching lines are dropped, but the '#'
        /// separator lines around the block stay in the file.
        /// </summary>
        public void RemoveKeyValuesForOldPostboxFolder(string oldname, string email)
        {
            try
            {

                if (File.Exists(IniFilePath))
                {
                    List<string> newlines = new List<string>();
                    IEnumerable<string> customizedKeys = CusSetting.Where(x => GetRelatedCustomizationKeys(x.Key, oldname, Identity.CurrentUserEmail)).Select(x => x.Key.Trim().ToUpper());
                    List<string> fullLines = File.ReadAllLines(IniFilePath).ToList();

                    foreach (var aLine in fullLines)
                    {
                        var splitLine = aLine.Split('=');
                        if ((splitLine[0] == null) || string.IsNullOrEmpty(splitLine[0]) || !customizedKeys.Contains(splitLine[0].Trim().ToUpper()))
                        {
                            newlines.Add(aLine);
                        }
                    }
                    File.WriteAllLines(IniFilePath, newlines);

                }
            }
            catch (Exception ex)
            {
                string message = string.Format("The customisation of app has been failed due to: {0}", ex.Message);

                logger.Error(string.Format("{0} {1}", string.Format("Old name: {0}, Email: {1}. {2}", oldname, email, "The customisation of app has been failed due to: {0}"), ex.Message), ex);
                ShowMessage(message);
            }

        }

        /// <summary>
        /// Produces the eleven lines appended for a new folder: a '#' line, eight zone values,
        /// "PageSizeCheck = ON" and a closing '#' line. CusSetting skips the separators because
        /// they contain '#'. Floats are formatted with the current culture, so 575F prints as "575"
        /// and the two unset fields print as "0".
        /// </summary>
        public IEnumerable<string> CreateKeyValues(string postbox, string email)
        {
            List<string> temp = new List<string>();
            temp.Add("#############################");
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WhiteZone_llx", postbox, email), WhiteZoneLlx));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WhiteZone_lly", postbox, email), WhiteZoneLly));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WhiteZone_urx", postbox, email), WhiteZoneUrx));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WhiteZone_ury", postbox, email), WhiteZoneUry));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WatchZone_X", postbox, email), AddressFindZoneDistanceFromLeft));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WatchZone_Y", postbox, email), AddressFindZoneDistanceFromTop));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WatchZone_Width", postbox, email), AddressFindZoneWidth));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|WatchZone_Height", postbox, email), AddressFindZoneHeight));
            temp.Add(string.Format("{0} = {1}", string.Format("{0}|{1}|PageSizeCheck", postbox, email), "ON"));
            temp.Add("#############################");
            return temp.AsEnumerable();
        }
    }

    class Cordinations
    {
        public string Name { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }
}
