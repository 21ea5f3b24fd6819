using System;
using System.Collections.Generic;
using TULP2G.Toolkit;
using TULP2G.Protocol;
using TULP2G.Output;

namespace TULP2G.Conversion
{
    /// <summary>
    /// This class contains methods used to read out the data from the phonebook files
    /// and to convert it into data contained in instances of the phonebook entry class.
    /// </summary>
    class PhonebookParser
    {
        #region Public methods

        /// <summary>
        /// Builds one entry per ADN record across all phonebook sets. Null or empty input gives an
        /// empty list, and a set without any ADN file adds nothing.
        /// </summary>
        public static List<PhonebookEntry> ParsePhonebookSets(List<Phonebook> phonebookSets)
        {
            List<PhonebookEntry> entries = new List<PhonebookEntry>();

            if (phonebookSets == null || phonebookSets.Count == 0)
            {
                return entries;
            }

            // Now parse out which file contains what data.
            foreach (Phonebook phonebook in phonebookSets)
            {
                // These lists are made fresh for each phonebook so that files of one set never
                // resolve the indexes of another set.
                List<AdnFile> adnFiles = new List<AdnFile>();
                List<IapFile> iapFiles = new List<IapFile>();
                List<Ext1File> ext1Files = new List<Ext1File>();
                List<SneFile> sneFiles = new List<SneFile>();
                // EMAIL and ANR files may occur more than once in a set, so each parsed file is
                // kept as its own list. Every other kind keeps only the last file of that kind
                // that was seen.
                List<List<EmailFile>> emailLists = new List<List<EmailFile>>();
                List<List<AnrFile>> anrLists = new List<List<AnrFile>>();
                List<AasFile> aasFiles = new List<AasFile>();
                List<GasFile> gasFiles = new List<GasFile>();
                List<GrpFile> grpFiles = new List<GrpFile>();
                List<PbcFile> pbcFiles = new List<PbcFile>();

                foreach (PhonebookFile file in phonebook.PhonebookFiles)
                {
                    switch (file.PhonebookFileKind)
                    {
                        case PhonebookFileKind.AdnFile:
                            adnFiles = AdnFile.Parse(file);
                            break;

                        case PhonebookFileKind.Ext1File:
                            ext1Files = Ext1File.Parse(file);
                            break;

                        case PhonebookFileKind.EmailFile:
                            List<EmailFile> emailFiles = EmailFile.Parse(file);
                            emailLists.Add(emailFiles);
                            break;

                        case PhonebookFileKind.IapFile:
                            iapFiles = IapFile.Parse(phonebook, file);
                            break;

                        case PhonebookFileKind.SneFile:
                            sneFiles = SneFile.Parse(file);
                            break;

                        case PhonebookFileKind.AnrFile:
                            List<AnrFile> anrFiles = AnrFile.Parse(file);
                            anrLists.Add(anrFiles);
                            break;

                        case PhonebookFileKind.AasFile:
                            aasFiles = AasFile.Parse(file);
                            break;

                        case PhonebookFileKind.GrpFile:
                            grpFiles = GrpFile.Parse(file);
                            break;

                        case PhonebookFileKind.GasFile:
                            gasFiles = GasFile.Parse(file);
                            break;

                        case PhonebookFileKind.PbcFile:
                            pbcFiles = PbcFile.Parse(file);
                            break;

                        default:
                            break;
                    }
                }

                // A set needs ADN records to give entries, because every other file is only looked
                // up through an ADN record number.
                if (adnFiles.Count == 0)
                {
                    // Skipping phonebook with no ADN file.
                    continue;
                }

                // Parse out the GSM data.
                foreach (AdnFile adnFile in adnFiles)
                {
                    // Create the phonebook entry with obligatory data: NAME + TELEPHONE NUMBER.
                    PhonebookEntry entry = new PhonebookEntry(adnFile.AlphaIdentifier);
                    
                    // The file type decides whether the SNE lookup goes by the ADN record number
                    // directly or through the IAP index.
                    entry.SecondName = GetSecondName(adnFile, iapFiles, sneFiles, phonebook.GetPhonebookFileType(PhonebookFileKind.SneFile));
                    entry.PhoneNumber = GetPhoneNumber(adnFile, ext1Files);
                    
                    // Look for additional number.
                    for (int i = 0; i < anrLists.Count; i++)
                    {
                        // One additional number is added per ANR file, even when the lookup fails.
                        // The list then holds an empty AdditionalNumber in that position, so its
                        // count always equals the number of ANR files.
                        entry.AdditionalNumbers.Add(GetAdditionalNumber(adnFile.RecordNumber, iapFiles, anrLists[i], 
                            phonebook.GetPhonebookFileType(PhonebookFileKind.AnrFile), aasFiles, ext1Files));
                    }

                    // Look for email address.
                    for (int i = 0; i < emailLists.Count; i++)
                    {
                        // One address is added per EMAIL file, with an empty string when nothing
                        // is found. Positions therefore match the order of the EMAIL files.
                        entry.EmailAddresses.Add(GetEmailAddress(adnFile.RecordNumber, iapFiles, emailLists[i], phonebook.GetPhonebookFileType(PhonebookFileKind.EmailFile)));
                    }

                    // Look for groups.
                    entry.Groups = GetGroups(adnFile.RecordNumber, grpFiles, gasFiles);
                    // Look for entry hidden status
                    entry.IsHiddenEntry = IsEntryHidden(adnFile.RecordNumber, pbcFiles);
                    entries.Add(entry);
                }
            }

            return entries;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Determines whether a certain phonebook entry is hidden.
        /// </summary>
        /// <param name="adnRecordNumber">
        /// The record number of the ADN file belonging to that entry
        /// </param>
        /// <param name="pbcFiles">
        /// The phonebook status files
        /// </param>
        /// <returns>True if the entry is hidden, False otherwise</returns>
        static bool IsEntryHidden(int adnRecordNumber, List<PbcFile> pbcFiles)
        {
            // Record numbers are 1-based, and PBC records are matched to ADN records by position.
            // A missing or out-of-range record counts as not hidden.
            if (pbcFiles == null || adnRecordNumber < 1 || adnRecordNumber > pbcFiles.Count)
            {
                return false;
            }

            // For example, ADN record 3 reads pbcFiles[2].
            PbcFile file = pbcFiles[adnRecordNumber - 1];
            return file.IsHiddenEntry;
        }

        /// <summary>
        /// Gets the groups the entry belongs to
        /// </summary>
        /// <param name="adnRecordNumber">The record number of the ADN file belonging to that entry</param>
        /// <param name="grpFiles">The files containing the group identifications of the phonebook entries</param>
        /// <param name="gasFiles">The files containing the group names of all groups.</param>
        /// <returns>A list of group names the entry belongs to</returns>
        static List<string> GetGroups(int adnRecordNumber, List<GrpFile> grpFiles, List<GasFile> gasFiles)
        {
            List<string> groups = new List<string>();
            // GRP records are matched to ADN records by position. A missing record gives an empty
            // group list, not an error.
            if (grpFiles == null || grpFiles.Count == 0 || adnRecordNumber < 1 || adnRecordNumber > grpFiles.Count)
            {
                return groups;
            }

            GrpFile file = grpFiles[adnRecordNumber - 1];
            if (file == null)
            {
                return groups;
            }

            // Each byte is a 1-based index into the GAS records, and 0 means no group. For
            // example, byte 2 gives gasFiles[1].GroupName, and any index beyond the GAS count is
            // skipped.
            foreach (byte index in file.GroupNameIdentifier)
            {
                if (index != 0 && index <= gasFiles.Count)
                {
                    groups.Add(gasFiles[index - 1].GroupName);
                }
            }

            return groups;
        }

        /// <summary>
        /// Gets the phone number from an ADN file and its extensions if any.
        /// </summary>
        /// <param name="adnFile">The ADN file instance.</param>
        /// <param name="ext1Files">The extension files coded using Ext1.</param>
        /// <returns>A phone number.</returns>
        static string GetPhoneNumber(AdnFile adnFile, List<Ext1File> ext1Files)
        {
            // The extension digits are appended after the main number, so the number reads in
            // ADN-then-EXT1 order.
            String phoneNumber = adnFile.DiallingNumberSscString;
            
            if (adnFile.HasExtension1)
            {
                phoneNumber += GetExtensionData(adnFile.Extension1Record, ext1Files);
            }

            return phoneNumber;
        }

        /// <summary>
        /// Gets an additional number from an ANR file and its extensions if any.
        /// </summary>
        /// <param name="iapFiles">The IAP files containing all indexes for all ANRs.</param>
        /// <param name="anrFiles">The ANR files from which an additional number might be retrieved.</param>
        /// <param name="anrFileType">The type of the ANR file</param>
        /// <param name="aasFiles">the files containing intitulaters for additional numbers.</param>
        /// <param name="ext1Files">The extension files.</param>
        /// <returns>An instance containing additional number + additional number type.</returns>
        static AdditionalNumber GetAdditionalNumber(int adnRecordNumber, List<IapFile> iapFiles, List<AnrFile> anrFiles, PhonebookFileType anrFileType, List<AasFile> aasFiles, List<Ext1File> ext1Files)
        {
            // The default, empty instance is returned for every failure path, so the caller always
            // gets a value and never null.
            AdditionalNumber addNumber = new AdditionalNumber();

            if (anrFiles == null || anrFiles.Count == 0)
            {
                return addNumber;
            }

            AnrFile anrFile = null;

            try
            {
                // A global file is indexed directly by ADN record number. A local file is reached
                // through the IAP record that has the same position as the ADN record.
                if (anrFileType == PhonebookFileType.GlobalFile)
                {
                    if (adnRecordNumber < 1 || adnRecordNumber > anrFiles.Count)
                    {
                        return addNumber;
                    }

                    anrFile = anrFiles[adnRecordNumber - 1];
                }
                else if (anrFileType == PhonebookFileType.LocalFile)
                {
                    if (iapFiles == null || iapFiles.Count == 0 || adnRecordNumber < 1)
                    {
                        return addNumber;
                    }

                    // In this case an ADN record has no matching IAP record. The exception has
                    // severity Continue, so the catch below swallows it and the empty number is
                    // returned.
                    if (adnRecordNumber > iapFiles.Count)
                    {
                        throw new FrameworkException("TULP2G.Conversion.SIM.AdditionalNumber.ShouldBeEqual",
                            "The number of files is EF ADN and EF IAP should be equal.",
                            ErrorClass.None, ErrorSeverity.Continue);
                    }

                    // Get IAP file for corresponding ADN file.
                    IapFile iapFile = iapFiles[adnRecordNumber - 1];

                    if (iapFile.IndexAdministration.ContainsKey(PhonebookFileKind.AnrFile))
                    {
                        // Get index to ANR file.
                        int index = iapFile.IndexAdministration[PhonebookFileKind.AnrFile];

                        // The IAP index is 1-based. A value of 0 or one beyond the ANR count means
                        // the entry has no number in this file.
                        if (index < 1 || index > anrFiles.Count)
                        {
                            return addNumber;
                        }

                        anrFile = anrFiles[index - 1];
                    }
                    else
                    {
                        throw new FrameworkException("TULP2G.Conversion.SIM.AdditionalNumber.NoKeyInIndex",
                            "Can not read additional number; no key found for ANR-file with record number " + adnRecordNumber + " in the IAP index file.",
                            ErrorClass.None, ErrorSeverity.Continue);
                    }
                }
                else
                {
                    throw new FrameworkException("TULP2G.Conversion.SIM.AdditionalNumber.IncorrectType",
                        "Can not read additional number; the file type should by Type 1 or Type 2 but is: " + Enum.GetName(typeof(PhonebookFileType), anrFileType),
                        ErrorClass.None, ErrorSeverity.Continue);
                }

                // Now we can retrieve the additional number.
                String aNumber = anrFile.AdditionalNumberSscContents;
                // Check for extension number.
                if (anrFile.HasExtension1)
                {
                    // We've got an extension number. Retrieve it.
                    aNumber += GetExtensionData(anrFile.Extension1Record, ext1Files);
                }

                // Retrieve the additional number type.
                String aNumberType = String.Empty;

                // Here 0x00 and 0xFF both mean no label is set. Otherwise the value is a 1-based
                // index into the AAS records, for example 1 gives aasFiles[0].
                if ((anrFile.AdditionalNumberTypeDescriptionRecordIdentifier != 0x00) && (anrFile.AdditionalNumberTypeDescriptionRecordIdentifier != 0xFF))
                {
                    if (anrFile.AdditionalNumberTypeDescriptionRecordIdentifier <= aasFiles.Count)
                    {
                        aNumberType = aasFiles[anrFile.AdditionalNumberTypeDescriptionRecordIdentifier - 1].AlphaText;
                    }
                }

                addNumber = new AdditionalNumber(aNumber, aNumberType);
            }
            catch (FrameworkException ex)
            {
                // Only Fatal severity escapes. Continue and Warning errors leave the default
                // result in place.
                if (ex.Severity == ErrorSeverity.Fatal)
                {
                    // In case of a fatal error, we will have to rethrow the error +\
                    // abort processing the phonebook entry
                    throw;
                }
                // In case of an error, simply discard this entry. It's not fatal.
            }

            return addNumber;
        }

        /// <summary>
        /// Returns the second name belonging to the phonebook entry. Second names like second given
        /// names, second family names, nicknames, etc.
        /// </summary>
        /// <param name="adnFile">The ADN file from which the phonebook entry is constructed.</param>
        /// <param name="iapFiles">The index file from which the file record is retrieved.</param>
        /// <param name="sneFiles">An array containing all SNE-files in case SNE-files are present</param>
        /// <param name="sneFileType">The type of the SNE-file. Is it a type1-file or a type2-file?</param>
        /// <returns>A string containing a second name</returns>
        static String GetSecondName(AdnFile adnFile, List<IapFile> iapFiles, List<SneFile> sneFiles, PhonebookFileType sneFileType)
        {
            if (sneFiles == null || sneFiles.Count == 0)
            {
                return String.Empty;
            }

            String secondName = String.Empty;

            try
            {
                if (sneFileType == PhonebookFileType.GlobalFile)
                {
                    // In a global file, SNE records line up with ADN records, so ADN record 5
                    // reads sneFiles[4].
                    if (adnFile.RecordNumber >= 1 && adnFile.RecordNumber <= sneFiles.Count)
                    {
                        secondName = sneFiles[adnFile.RecordNumber - 1].SecondName;
                    }
                }
                else if (sneFileType == PhonebookFileType.LocalFile)
                {
                    if (iapFiles == null || iapFiles.Count == 0 || adnFile.RecordNumber < 1)
                    {
                        return String.Empty;
                    }

                    // The exception has severity Continue, so it is caught below and an empty name
                    // is returned.
                    if (adnFile.RecordNumber > iapFiles.Count)
                    {
                        throw new FrameworkException("TULP2G.Conversion.SIM.GetSecondName.ShouldBeEqual",
                            "The number of files is EF ADN and EF IAP should be equal.",
                            ErrorClass.None, ErrorSeverity.Continue);
                    }

                    // Get IAP file for corresponding ADN file.
                    IapFile iapFile = iapFiles[adnFile.RecordNumber - 1];

                    if (iapFile.IndexAdministration.ContainsKey(PhonebookFileKind.SneFile))
                    {
                        // Get index to SNE file.
                        int index = iapFile.IndexAdministration[PhonebookFileKind.SneFile];

                        if (index >= 1 && index <= sneFiles.Count)
                        {
                            secondName = sneFiles[index - 1].SecondName;
                        }
                    }
                }
                else
                {
                    throw new FrameworkException("TULP2G.Conversion.SIM.GetSecondName.IncorrectType",
                        "Can not read second name; the file type should by Type 1 or Type 2 but is: " + Enum.GetName(typeof(PhonebookFileType), sneFileType),
                        ErrorClass.None, ErrorSeverity.Continue);
                }
            }
            catch (FrameworkException ex)
            {
                // Only Fatal severity propagates. Any other FrameworkException yields an empty
                // second name.
                if (ex.Severity == ErrorSeverity.Fatal)
                {
                    // In case of a fatal error, we will have to rethrow the error +\
                    // abort processing the phonebook entry
                    throw;
                }
                // In case of an error, simply discard this entry. It's not fatal.
            }

            return secondName;
        }

        /// <summary>
        /// Gets the email address for a phonebook entry from a certain EF EMAIL.
        /// </summary>
        /// <param name="adnRecordNumber">The recordnumber of the ADN file in which the phonebook entry is stored.</param>
        /// <param name="iapFiles">>The index file from which the file record is retrieved.</param>
        /// <param name="emailFiles">The email files containing the email addressans.</param>
        /// <param name="emailFileType">The type of the email file.</param>
        /// <returns>An email address.</returns>
        static String GetEmailAddress(int adnRecordNumber, List<IapFile> iapFiles, List<EmailFile> emailFiles, PhonebookFileType emailFileType)
        {
            String emailAddress = String.Empty;

            if (emailFiles == null || emailFiles.Count == 0)
            {
                return emailAddress;
            }

            try
            {
                // A global EMAIL file is indexed by ADN record number. A local one is reached
                // through the EMAIL index held in the matching IAP record.
                if (emailFileType == PhonebookFileType.GlobalFile)
                {
                    if (adnRecordNumber >= 1 && adnRecordNumber <= emailFiles.Count)
                    {
                        emailAddress = emailFiles[adnRecordNumber - 1].EmailAddress;
                    }
                }
                else if (emailFileType == PhonebookFileType.LocalFile)
                {
                    if (iapFiles == null || iapFiles.Count == 0 || adnRecordNumber < 1)
                    {
                        return emailAddress;
                    }

                    // Severity Continue means this is caught below, and the result is an empty
                    // address.
                    if (adnRecordNumber > iapFiles.Count)
                    {
                        throw new FrameworkException("TULP2G.Conversion.SIM.EmailAddress.ShouldBeEqual",
                            "The number of files is EF ADN and EF IAP should be equal.",
                            ErrorClass.None, ErrorSeverity.Continue);
                    }

                    // Get IAP file for corresponding ADN file.
                    IapFile iapFile = iapFiles[adnRecordNumber - 1];

                    if (iapFile.IndexAdministration.ContainsKey(PhonebookFileKind.EmailFile))
                    {
                        // Get index to Email file.
                        int index = iapFile.IndexAdministration[PhonebookFileKind.EmailFile];

                        if (index >= 1 && index <= emailFiles.Count)
                        {
                            emailAddress = emailFiles[index - 1].EmailAddress;
                        }
                    }
                }
                else
                {
                    throw new FrameworkException("TULP2G.Conversion.SIM.EmailAddress.IncorrectType",
                        "Can not read email addresses ; the file type should by Type 1 or Type 2 but is: " + Enum.GetName(typeof(PhonebookFileType), emailFileType),
                        ErrorClass.None, ErrorSeverity.Continue);
                }
            }
            catch (FrameworkException ex)
            {
                if (ex.Severity == ErrorSeverity.Fatal)
                {
                    // In case of a fatal error, we will have to rethrow the error +\
                    // abort processing the phonebook entry
                    throw;
                }
                // In case of an error, simply discard this entry. It's not fatal.
            }

            return emailAddress;
        }

        /// <summary>
        /// Gets the data stored in the Ext1 files.
        /// </summary>
        /// <param name="extension1Record">The link to the extension1 file</param>
        /// <param name="ext1Files">The extension1 files from which data may be read.</param>
        /// <returns>A string containing the data retrieved from the extension files.</returns>
        static String GetExtensionData(int extension1Record, List<Ext1File> ext1Files)
        {
            // Follows a chain of 1-based EXT1 records and concatenates their data. If the chain
            // points outside the list, it stops and keeps the data gathered so far.
            if (ext1Files == null || ext1Files.Count == 0)
            {
                return String.Empty;
            }

            String extensionData = String.Empty;
            int curExtRecord = extension1Record ;
            
            try
            {
                // Read out the extension record data
                // Read out the first record.
                if (curExtRecord < 1 || curExtRecord > ext1Files.Count)
                {
                    return extensionData;
                }

                extensionData += ext1Files[curExtRecord - 1].ExtensionData;

                // Read out possible another record.
                byte counter = 1;
                // Each record may name the next record. An out-of-range link ends the chain
                // without an error.
                while (ext1Files[curExtRecord - 1].HasNextRecord)
                {
                    curExtRecord = ext1Files[curExtRecord - 1].NextRecord;
                    if (curExtRecord < 1 || curExtRecord > ext1Files.Count)
                    {
                        break;
                    }

                    extensionData += ext1Files[curExtRecord - 1].ExtensionData;

                    // We don't want any crazy devices to link the EXT1 files, so only 255 EXT1
                    // files are allowed to be linked.
                    if (counter++ == 0)
                    {
                        // The counter is a byte, so it wraps to 0 after 255 increments and the
                        // loop stops with a Warning. A cyclic chain therefore ends, and the data
                        // collected so far is returned.
                        throw new FrameworkException("TULP2G.Conversion.SIM.ExtensionData.IncorrectType",
                            "Can not read extension1 data; the type records are not correctly linked.",
                            ErrorClass.None, ErrorSeverity.Warning);
                    }
                }
            }
            catch (FrameworkException ex)
            {
                // Warning-level errors, including the chain-length limit, are swallowed, so
                // partial extension data is still returned.
                if (ex.Severity == ErrorSeverity.Fatal)
                {
                    // In case of a fatal error, we will have to rethrow the error +\
                    // abort processing the phonebook entry
                    throw;
                }
                // In case of an error, simply discard this entry. It's not fatal.
            }

            return extensionData;
        }

        /// <summary>
        /// Splits up the complete phonebook file into parts. Every phonebook file consists of a number
        /// of records of equal size.
        /// </summary>
        /// <param name="phonebookFile">The phonebook file to be extracted into records.</param>
        /// <returns>A List containing the records.</returns>
        internal static List<Byte[]> GetRecords(PhonebookFile phonebookFile)
        {
            // Splits the file data into fixed-length records as described by the header. Records
            // that do not fit completely in the data are dropped.
            List<Byte[]> records = new List<Byte[]>();

            if (phonebookFile == null)
            {
                return records;
            }

            // Retrieve the file header.
            UsimSelectFileResponse fileHeader = UsimSelectFileResponse.Parse(phonebookFile.FileHeader);

            if (fileHeader == null)
            {
                return records;
            }

            // Reserve room for all records.
            records.Capacity = fileHeader.NumberOfRecords;

            // Get the records.
            for (int i = 0; i < fileHeader.NumberOfRecords; i++)
            {
                // The product is computed as a long so that a large record count times the record
                // length cannot overflow int. A short or missing data block simply yields fewer
                // records.
                if (phonebookFile.FileData == null ||
                    (long)(i + 1) * fileHeader.RecordLength > phonebookFile.FileData.Length)
                {
                    break;
                }

                Byte[] record = new Byte[fileHeader.RecordLength];
                // For example, with a record length of 30, record i = 2 copies bytes 60 to 89.
                Array.Copy(phonebookFile.FileData, i * fileHeader.RecordLength, record, 0, fileHeader.RecordLength);

                records.Add(record);
            }

            return records;
        }


        #endregion
    }
}
