/*
 * Pulls IrMC object stores (the pb store and call lists, calendar, notes, message boxes,
 * bookmarks, clock and device info) from a device over an OBEX session and hands each returned
 * file to the framework as an item. Connect must run first, because it sets the packet size that
 * every later Receive uses. Every reader then goes through Get, which sends one OBEX Get through
 * the shared communication plugin, gathers multi-frame replies with GetAllPackages, and returns
 * null when the device refuses. The pb, calendar, note, message and bookmark readers first fetch
 * the store's info.log through ReadInfoLog, whose record count bounds the LEVEL3 per-record loop.
 * They then pick the file layout by IrMC level. Failures become error items rather than
 * exceptions, apart from argument checks and connection-state checks.
 */
using System;
using TULP2G.Output;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;

using TULP2G.Input;
using TULP2G.Toolkit.OBEX;
using TULP2G.Toolkit;

namespace TULP2G.Protocol.IRMC
{
    public class CommandIRMC
    {
        /// <summary>
        /// Member names double as bookmark file extensions: ReadBookMark passes Enum.GetName of
        /// each, so url becomes "url" and vbm becomes "vbm", with url tried first.
        /// </summary>
        private enum enBookMarkExt
        {
            url,
            vbm
        }
        /// <summary>
        /// Connection state kept by Connect and Disconnect. Connect refuses only CONNECTED and
        /// Disconnect refuses only DISCONNECTED, so either call is allowed from ERROR. CONNECTING
        /// and DISCONNECTING are set only while a request is waiting for its reply.
        /// </summary>
        private enum enStatus
        {
            CONNECTED,
            CONNECTING,
            DISCONNECTING,
            DISCONNECTED,
            ERROR
        }

        /// <summary>
        /// Selects the file layout the store readers request: LEVEL2 asks for one whole-store file,
        /// LEVEL3 for numbered per-record files, and LEVEL4 for the LUID change counter and change
        /// log. LEVEL1 matches no case in the read switches, so a reader at that level returns
        /// false after fetching the info log.
        /// </summary>
        public enum enIRMC_LEVEL
        {
            LEVEL1,
            LEVEL2,
            LEVEL3,
            LEVEL4
        }

        /// <summary>
        /// Transport for every frame. Each request method sends one frame and then blocks in
        /// Receive for its reply, so requests and replies are paired strictly in sequence.
        /// </summary>
        private ICommunicationPlugin comm;
        /// <summary>
        /// Supplies the framework that stores items and error items, and the progress object whose
        /// Cancel flag GetAllPackages polls.
        /// </summary>
        private ProtocolPlugin proc;

        private enStatus status = enStatus.DISCONNECTED;
        /// <summary>
        /// When true, which is the default, Get, SetPath and RootPath add a Connection-Id header
        /// carrying a new four-byte array ahead of their other headers.
        /// </summary>
        private bool connectID = true;
        /// <summary>
        /// Maximum byte count passed to every Receive. The value 8192 applies until Connect
        /// replaces it with the device's announced size plus 5.
        /// </summary>
        private int packageSize = 8192;
        /// <summary>
        /// Names the LUID change log fetched at LEVEL4: with "0", the path ends in luid/0.log.
        /// </summary>
        private readonly string syncAnchor = "0";
        private bool folderBrowsingUCS2;


        /// <summary>
        /// Layout used by the calendar, note, message and bookmark readers and by the pb store; the
        /// icl, ocl and mcl reads always use LEVEL2.
        /// </summary>
        private enIRMC_LEVEL irmcLevel = enIRMC_LEVEL.LEVEL2;
 
        /// <summary>
        /// Both plugins are required; a null for either one throws before any field is set.
        /// </summary>
        public CommandIRMC(ICommunicationPlugin c, ProtocolPlugin p)
        {
            if (c == null || p == null)
            {
                throw new ArgumentException("CommunicationPlugin and ProtocolPlugin can't be null");
            }
            proc = p;
            comm = c; 
        }


        public bool FolderBrowsingUCS2
        {
            get { return folderBrowsingUCS2; }
            set { folderBrowsingUCS2 = value; }
        }
        /// <summary>
        /// Each reader switches on the field when it runs, so a change affects only reads that
        /// start afterwards.
        /// </summary>
        public enIRMC_LEVEL IRMCLevel
        {
            get { return irmcLevel; }
            set { irmcLevel = value; }
        }

        /// <summary>
        /// Read by Get, SetPath and RootPath on every call, so it can be toggled between requests.
        /// </summary>
        public  bool ConnectID
        {
            get { return connectID; }
            set { connectID = value; }
        }

        /// <summary>
        /// Reads four stores in turn: pb at the configured level, then icl, ocl and mcl at LEVEL2.
        /// Each failure adds its own error item and does not stop the later reads. A store whose
        /// info.log fails gets two error items, one carrying ReadInfoLog's message and one from
        /// here.
        /// </summary>
        public void ReadPhoneBook()
        {
            if (!ReadPhoneBook("pb", irmcLevel))
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading phonebook",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
            if (!ReadPhoneBook("icl", enIRMC_LEVEL.LEVEL2))
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading ICL",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
            if (!ReadPhoneBook("ocl", enIRMC_LEVEL.LEVEL2))
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading OCL",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
            if (!ReadPhoneBook("mcl", enIRMC_LEVEL.LEVEL2))
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading MCL",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
        }
        
        /// <summary>
        /// Reads the store's info.log first. If it is missing or has no record count, the method
        /// reports the error and returns false without requesting any data. Result: true when
        /// LEVEL2 or LEVEL3 stored something, or LEVEL4 stored the change counter.
        /// </summary>
        private bool ReadPhoneBook(string entry, enIRMC_LEVEL level)
        {
            Byte[] b = null;   
            int i = 0;
            bool ok = false;
            int voffset; 

            // The entry is uppercased here and lowercased again inside ReadInfoLog, so only the
            // item name keeps the capitals. For example, "pb" gives the path telecom/pb/info.log
            // and the item InfoLog.PB.
            try
            {
                // infolog
                i = ReadInfoLog(entry.ToUpper());
            }
            catch (FrameworkException e)
            {
                proc.Framework.CreateErrorItem("",
                                               e.Message,
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
                return false;
            }

            // read pb data
            switch (level)
            {
                // One request for the whole store, such as telecom/pb.vcf. The body is decoded as
                // ASCII and stored under a name ending in VCARD.pb.
                case enIRMC_LEVEL.LEVEL2:
                    b = Get("telecom/" + entry + ".vcf");
                    if (b != null)
                    {
                        proc.Framework.CreateItem(
                                "Protocol.IRMC.ProtocolPlugin.VCARD." + entry,
                                System.Text.ASCIIEncoding.ASCII.GetString(b),
                                "IRMC",
                                StorageTypes.EXTERNAL_STORAGE,
                                ItemTypes.BINARY);
                        return true;
                    }
                    break;
                case enIRMC_LEVEL.LEVEL3:
                    ok = false;
                    // Tries every index from 0 up to and including the info.log count, so
                    // Total-Records:3 gives four requests, 0.vcf to 3.vcf. A null reply only skips
                    // that index. ok records whether any record was stored, and all records share
                    // one item name.
                    for (voffset = 0; voffset <= i; voffset++)
                    {
                        b = Get("telecom/" + entry + "/" + voffset.ToString() + ".vcf");
                        if (b != null)
                        {
                            proc.Framework.CreateItem(
                                     "Protocol.IRMC.ProtocolPlugin.VCARD." + entry,
                                     System.Text.ASCIIEncoding.ASCII.GetString(b),
                                    "IRMC",
                                    StorageTypes.EXTERNAL_STORAGE,
                                    ItemTypes.BINARY);
                            ok = true;
                        }
                    }
                    if (ok)
                    {
                        return true;
                    }
                    break;
                // Fetches the change counter first. The change log is requested only when the
                // counter exists, and the store has been read once the counter is stored.
                case enIRMC_LEVEL.LEVEL4:
                        b = Get("telecom/" + entry + "/luid/cc.log");
                        if (b != null)
                        {
                            proc.Framework.CreateItem(
                                   "Protocol.IRMC.ProtocolPlugin.VCARD.CC." + entry,
                                   System.Text.ASCIIEncoding.ASCII.GetString(b),
                                   "IRMC",
                                   StorageTypes.EXTERNAL_STORAGE,
                                   ItemTypes.BINARY);

                            // get the LUID change log file
                            b = Get("telecom/" + entry + "/luid/" + syncAnchor + ".log");
                            if (b != null)
                            {
                                // A zero-length change log creates no item and does not change the
                                // result.
                                if (b.GetLength(0) > 0)
                                {
                                    proc.Framework.CreateItem(
                                        "Protocol.IRMC.ProtocolPlugin.VCARD.LOG",
                                        System.Text.ASCIIEncoding.ASCII.GetString(b),
                                        "IRMC",
                                        StorageTypes.EXTERNAL_STORAGE,
                                        ItemTypes.BINARY);
                                }
                            }
                            return true;
                        }

                    break;
            }
            // Reached when the chosen layout returned nothing, and also for LEVEL1, which has no
            // case.
            return false;
        }

        /// <summary>
        /// Follows the same sequence as the private pb reader, for the CAL store and .vcs files.
        /// When no data file comes back it adds no error item of its own, so callers learn of it
        /// only from the return value.
        /// </summary>
        public bool ReadCalendar()
        {
            Byte[] b = null;

            int i = 0;
            bool ok = false;
            try
            {
                // infolog
                i = ReadInfoLog("CAL");
            }
            catch (FrameworkException e)
            {
                proc.Framework.CreateErrorItem("",
                                               e.Message,
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
                return false;
            }
            switch (irmcLevel)
            {
                case enIRMC_LEVEL.LEVEL2:
                    b = Get("telecom/cal.vcs");
                    if (b != null)
                    {
                        proc.Framework.CreateItem(
                                "Protocol.IRMC.ProtocolPlugin.VCAL",
                                System.Text.ASCIIEncoding.ASCII.GetString(b),
                                "IRMC",
                                StorageTypes.EXTERNAL_STORAGE,
                                ItemTypes.BINARY);
                        return true;
                    }
                    break;
                
                case enIRMC_LEVEL.LEVEL3:
                    ok = false;
                    // The count from info.log is inclusive here as well: a count of 2 requests
                    // 0.vcs, 1.vcs and 2.vcs.
                    for (int j = 0; j <= i; j++)
                    {
                        b = Get("telecom/cal/" + j.ToString() + ".vcs");
                        if (b != null)
                        {
                            proc.Framework.CreateItem(
                                    "Protocol.IRMC.ProtocolPlugin.VCAL",
                                    System.Text.ASCIIEncoding.ASCII.GetString(b),
                                    "IRMC",
                                    StorageTypes.EXTERNAL_STORAGE,
                                    ItemTypes.BINARY);
                            ok = true;
                        }
                    }
                    if (ok)
                    {
                        return true;
                    }
                    break;

                case enIRMC_LEVEL.LEVEL4:
                    // get luid change log
                    b = Get("telecom/cal/luid/cc.log");
                    // The change log is requested only after a non-null counter reply, and it is
                    // stored only when it is non-empty.
                    if (b != null)
                    {
                        proc.Framework.CreateItem(
                               "Protocol.IRMC.ProtocolPlugin.VCAL.CC",
                               System.Text.ASCIIEncoding.ASCII.GetString(b),
                               "IRMC",
                               StorageTypes.EXTERNAL_STORAGE,
                               ItemTypes.BINARY);

                        // get the LUID change log file
                        b = Get("telecom/cal/luid/" + syncAnchor + ".log");
                        if (b != null)
                        {
                            if (b.GetLength(0) > 0)
                            {
                                proc.Framework.CreateItem(
                                    "Protocol.IRMC.ProtocolPlugin.VCAL.LOG",
                                    System.Text.ASCIIEncoding.ASCII.GetString(b),
                                    "IRMC",
                                    StorageTypes.EXTERNAL_STORAGE,
                                    ItemTypes.BINARY);
                            }
                        }
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Mirrors ReadCalendar for the NT store and .vnt files. It fetches the info log at
        /// telecom/nt/info.log, then uses one of the three layouts chosen by irmcLevel.
        /// </summary>
        public bool ReadNote()
        {
            Byte[] b = null;

            int i = 0;
            bool ok = false;
            try
            {
                // infolog
                i = ReadInfoLog("NT");
            }
            catch (FrameworkException e)
            {
                proc.Framework.CreateErrorItem("",
                                               e.Message,
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
                return false;
            }

            // read note data
            switch (irmcLevel)
            {
                case enIRMC_LEVEL.LEVEL2:
                    b = Get("telecom/nt.vnt");
                    if (b != null)
                    {
                        proc.Framework.CreateItem(
                                "Protocol.IRMC.ProtocolPlugin.VNOTE",
                                System.Text.ASCIIEncoding.ASCII.GetString(b),
                                "IRMC",
                                StorageTypes.EXTERNAL_STORAGE,
                                ItemTypes.BINARY);
                        return true;
                    }
                    break;
                case enIRMC_LEVEL.LEVEL3:
                    ok = false;
                    for (int j = 0; j <= i; j++)
                    {
                        b = Get("telecom/nt/" + j.ToString() + ".vnt");
                        if (b != null)
                        {
                            proc.Framework.CreateItem(
                                    "Protocol.IRMC.ProtocolPlugin.VNOTE",
                                    System.Text.ASCIIEncoding.ASCII.GetString(b),
                                    "IRMC",
                                    StorageTypes.EXTERNAL_STORAGE,
                                    ItemTypes.BINARY);
                            ok = true;
                        }
                    }
                    if (ok)
                    {
                        return true;
                    }
                    break;
                case enIRMC_LEVEL.LEVEL4:
                    b = Get("telecom/nt/luid/cc.log");
                    if (b != null)
                    {
                        proc.Framework.CreateItem(
                               "Protocol.IRMC.ProtocolPlugin.VNOTE.CC",
                               System.Text.ASCIIEncoding.ASCII.GetString(b),
                               "IRMC",
                               StorageTypes.EXTERNAL_STORAGE,
                               ItemTypes.BINARY);

                        // get the LUID change log file
                        b = Get("telecom/nt/luid/" + syncAnchor + ".log");
                        if (b != null)
                        {
                            if (b.GetLength(0) > 0)
                            {
                                proc.Framework.CreateItem(
                                    "Protocol.IRMC.ProtocolPlugin.VNOTE.LOG",
                                    System.Text.ASCIIEncoding.ASCII.GetString(b),
                                    "IRMC",
                                    StorageTypes.EXTERNAL_STORAGE,
                                    ItemTypes.BINARY);
                            }
                        }
                    }

                    break;
            }
            return false;
        }

        /// <summary>
        /// Each of the three box readers wraps ReadMessage and turns a false result into one extra
        /// error item that names the box.
        /// </summary>
        public void ReadInMsg()
        {
            if (!ReadMessage("in"))
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading inbox message",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
        }
        public void ReadOutMsg()
        {
            if (!ReadMessage("out"))
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading outbox message",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
        }
        public void ReadSentMsg()
        {
            if (!ReadMessage("sent")) 
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading sentbox message",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
        }
        /// <summary>
        /// The info log comes from telecom/msg/&lt;box&gt;/info.log, but the data paths leave out
        /// msg/. For box "in", LEVEL2 asks for telecom/inmsg.vmg, LEVEL3 for telecom/in/0.vmg and
        /// up, and LEVEL4 for telecom/in/luid/cc.log.
        /// </summary>
        private bool ReadMessage(string entry)
        {
            Byte[] b = null; 
            int i = 0;
            bool ok = false;
            try
            {
                // infolog
                i = ReadInfoLog("msg/" + entry.ToUpper());
            }
            catch (FrameworkException e)
            {
                proc.Framework.CreateErrorItem("",
                                               e.Message,
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
                return false;
            }

            // read msg data
            switch (irmcLevel)
            {
                case enIRMC_LEVEL.LEVEL2:
                    // The box name is joined straight to msg.vmg, so "sent" gives
                    // telecom/sentmsg.vmg. The item is named VMSG.msgsent, while LEVEL3 items drop
                    // the msg prefix and are named VMSG.sent.
                    b = Get("telecom/" + entry + "msg.vmg");
                    if (b != null)
                    {
                        proc.Framework.CreateItem(
                               "Protocol.IRMC.ProtocolPlugin.VMSG.msg" + entry,
                               System.Text.ASCIIEncoding.ASCII.GetString(b),
                               "IRMC",
                               StorageTypes.EXTERNAL_STORAGE,
                               ItemTypes.BINARY);
                        return true;
                    }
                    break;
                case enIRMC_LEVEL.LEVEL3:
                    ok = false;
                    // Inclusive loop over record indexes, as in the other LEVEL3 readers; indexes
                    // that return null are skipped.
                    for (int j = 0; j <= i; j++)
                    {
                        b = Get("telecom/" + entry + "/" + j.ToString() + ".vmg");
                        if (b != null)
                        {
                            proc.Framework.CreateItem(
                                    "Protocol.IRMC.ProtocolPlugin.VMSG." + entry,
                                    System.Text.ASCIIEncoding.ASCII.GetString(b),
                                    "IRMC",
                                    StorageTypes.EXTERNAL_STORAGE,
                                    ItemTypes.BINARY);
                            ok = true;
                        }
                    }
                    if (ok)
                    {
                        return true;
                    }
                    break;
                case enIRMC_LEVEL.LEVEL4:
                    b = Get("telecom/" + entry + "/luid/cc.log");
                    if (b != null)
                    {
                        // Here an empty counter file suppresses both items. The change log that
                        // follows is stored even when it is empty, unlike the phonebook, calendar
                        // and note readers. The box has been read once the counter is stored.
                        if (b.GetLength(0) > 0)
                        {
                            proc.Framework.CreateItem(
                                   "Protocol.IRMC.ProtocolPlugin.VMSG.CC." + entry + "",
                                   System.Text.ASCIIEncoding.ASCII.GetString(b),
                                   "IRMC",
                                   StorageTypes.EXTERNAL_STORAGE,
                                   ItemTypes.BINARY);

                            // get the LUID change log file
                            b = Get("telecom/" + entry + "/luid/" + syncAnchor + ".log");
                            if (b != null)
                            {
                                proc.Framework.CreateItem(
                                       "Protocol.IRMC.ProtocolPlugin.VMSG.LOG." + entry,
                                       System.Text.ASCIIEncoding.ASCII.GetString(b),
                                       "IRMC",
                                       StorageTypes.EXTERNAL_STORAGE,
                                       ItemTypes.BINARY);
                            }
                            return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Makes a single request, with no info log and no level switch. A null reply, refusal
        /// included, becomes one error item.
        /// </summary>
        public void ReadMMH()
        {
            Byte[] b = null;
            b = Get("telecom/mmh.vmg");
            if (b != null)
            {
                proc.Framework.CreateItem(
                        "Protocol.IRMC.ProtocolPlugin.VMSG.MMH",
                        System.Text.ASCIIEncoding.ASCII.GetString(b),
                        "IRMC",
                        StorageTypes.EXTERNAL_STORAGE,
                        ItemTypes.BINARY);
                return;
            }

            proc.Framework.CreateErrorItem("",
                                           "Failed reading MMH",
                                           ErrorClass.EC_ERROR,
                                           ErrorSeverity.ES_MAJOR);
        }
        /// <summary>
        /// The &amp;&amp; short-circuits: vbm is requested only when the url attempt returns false,
        /// and the error item is added only when both fail. Each attempt reads BM's info.log again.
        /// A failed url attempt therefore leaves a second InfoLog.BM item, or a second error item
        /// when the log itself is missing.
        /// </summary>
        public void ReadBookMark()
        {
            if ((!ReadBookMark(Enum.GetName(typeof(enBookMarkExt), enBookMarkExt.url))) &&
                (!ReadBookMark(Enum.GetName(typeof(enBookMarkExt), enBookMarkExt.vbm))))
            {
                proc.Framework.CreateErrorItem("",
                                               "Failed reading BookMarks",
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
            }
        }
        private bool ReadBookMark(string ext)
        {

            Byte[] b = null;

            // info log
            int i = 0;
            bool ok = false;

            try
            {
                // infolog
                i = ReadInfoLog("BM");
            }
            catch (FrameworkException e)
            {
                proc.Framework.CreateErrorItem("",
                                               e.Message,
                                               ErrorClass.EC_ERROR,
                                               ErrorSeverity.ES_MAJOR);
                return false;
            }


            switch (irmcLevel)
            {
                case enIRMC_LEVEL.LEVEL2:
                    // ext picks the file: telecom/bm.url or telecom/bm.vbm.
                    b = Get("telecom/bm." + ext);
                    if (b != null)
                    {
                        proc.Framework.CreateItem(
                                "Protocol.IRMC.ProtocolPlugin.VBOOKMARK",
                                System.Text.ASCIIEncoding.ASCII.GetString(b),
                                "IRMC",
                                StorageTypes.EXTERNAL_STORAGE,
                                ItemTypes.BINARY);
                        return true;
                    }
                    break;
                case enIRMC_LEVEL.LEVEL3:
                    ok = false;
                    // Requests telecom/bm/0.<ext> through telecom/bm/<count>.<ext>, skipping
                    // indexes that return null.
                    for (int j = 0; j <= i; j++)
                    {
                        b = Get("telecom/bm/" + j.ToString() + "." + ext);
                        if (b != null)
                        {
                            proc.Framework.CreateItem(
                                    "Protocol.IRMC.ProtocolPlugin.VBOOKMARK",
                                    System.Text.ASCIIEncoding.ASCII.GetString(b),
                                    "IRMC",
                                    StorageTypes.EXTERNAL_STORAGE,
                                    ItemTypes.BINARY);
                            ok = true;
                        }
                    }
                    if (ok)
                    {
                        return true;
                    }
                    break;
                // The LEVEL4 paths do not use ext; once the first call from ReadBookMark has
                // stored the change counter, the second is not made.
                case enIRMC_LEVEL.LEVEL4:
                    b = Get("telecom/bm/luid/cc.log");
                    if (b != null)
                    {
                        if (b.GetLength(0) > 0)
                        {
                            proc.Framework.CreateItem(
                                   "Protocol.IRMC.ProtocolPlugin.VBOOKMARK.CC",
                                   System.Text.ASCIIEncoding.ASCII.GetString(b),
                                   "IRMC",
                                   StorageTypes.EXTERNAL_STORAGE,
                                   ItemTypes.BINARY);

                            // get the LUID change log file
                            b = Get("telecom/bm/luid/" + syncAnchor + ".log");
                            // As with the message boxes, the change log is stored even when empty;
                            // only a null reply skips it.
                            if (b != null)
                            {
                                proc.Framework.CreateItem(
                                       "Protocol.IRMC.ProtocolPlugin.VBOOKMARK.LOG",
                                       System.Text.ASCIIEncoding.ASCII.GetString(b),
                                       "IRMC",
                                       StorageTypes.EXTERNAL_STORAGE,
                                       ItemTypes.BINARY);
                            }
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }
        /// <summary>
        /// Unlike the other readers, it stores the reply bytes as received instead of decoding them
        /// as ASCII text.
        /// </summary>
        public bool ReadRTC()
        {
            Byte[] b = null;
            b = Get("telecom/rtc.txt");
            if (b != null)
            {
                proc.Framework.CreateItem(
                        "Protocol.IRMC.ProtocolPlugin.RTC",
                        b,
                        "IRMC",
                        StorageTypes.EXTERNAL_STORAGE,
                        ItemTypes.BINARY);
                return true;
            }

            proc.Framework.CreateErrorItem("",
                                            "Failed reading Real time clock",
                                            ErrorClass.EC_ERROR,
                                            ErrorSeverity.ES_MAJOR);
            return false;
        }
        /// <summary>
        /// Fetches telecom/&lt;entry&gt;/info.log, stores it as an item whatever its content, and
        /// returns the number after Total-Records:. The item is created before parsing, so a log
        /// without a usable count is still kept even though the call then throws.
        /// </summary>
        private int ReadInfoLog(string entry)
        {
            Byte[] b = null;
            int ret = 0;

            b = Get("telecom/" + entry.ToLower() + "/info.log");
            if (b != null)
            {
                proc.Framework.CreateItem(
                        "Protocol.IRMC.ProtocolPlugin.InfoLog." + entry.ToUpper(),
                        System.Text.ASCIIEncoding.ASCII.GetString(b),
                        "IRMC",
                        StorageTypes.EXTERNAL_STORAGE,
                        ItemTypes.BINARY);

                // The first match wins, and the digit group may be empty. Total-Records:42 returns
                // 42. "Total-Records: 42", with a space, or a log without the label leaves Value
                // empty, which int.Parse rejects. A count beyond int range overflows. Both cases
                // become FrameworkException.
                Regex rx = new Regex(@"Total-Records:(?<count>[0-9]*)");
                Match m = rx.Match(System.Text.ASCIIEncoding.ASCII.GetString(b));
                try
                {
                    ret = int.Parse(m.Groups["count"].Value);
                } catch (Exception) {
                    throw new FrameworkException("",
                                                    "Failed reading Infolog entry telecom/" + entry.ToLower(),
                                                    ErrorClass.EC_TIMEOUT, ErrorSeverity.ES_NORMAL);
                }
                return ret;
            }

            // A missing file and a parse failure raise the same message, so callers cannot tell
            // the two apart from the text.
            throw new FrameworkException("",
                                            "Failed reading Infolog entry telecom/" + entry.ToLower(),
                                            ErrorClass.EC_TIMEOUT, 
                                            ErrorSeverity.ES_NORMAL);
        }
        /// <summary>
        /// Makes one request for telecom/devinfo.txt and stores it as ASCII text. A null reply adds
        /// an error item and returns false.
        /// </summary>
        public bool ReadDevInfo()
        {
            Byte[] b = null;
            b = Get("telecom/devinfo.txt");
            if (b != null)
            {
                proc.Framework.CreateItem(
                       "Protocol.IRMC.ProtocolPlugin.DeviceInfo",
                       System.Text.ASCIIEncoding.ASCII.GetString(b),
                       "IRMC",
                       StorageTypes.EXTERNAL_STORAGE,
                       ItemTypes.BINARY);
                return true;
            }

            proc.Framework.CreateErrorItem("",
                                           "Failed reading Devive info",
                                           ErrorClass.EC_ERROR,
                                           ErrorSeverity.ES_MAJOR);
            return false;
        }

        /// <summary>
        /// Collects a reply that spans several frames. It starts with the data already carried by
        /// the first CONTINUE frame, then keeps sending header-less Get requests until SUCCESS
        /// supplies the last piece. Returns null on any other reply, no reply or user cancel,
        /// discarding what was gathered.
        /// </summary>
        private byte[] GetAllPackages(Continue con)
        {
            // Accumulates parts in arrival order; only a SUCCESS frame returns the buffer.
            MemoryStream ms = new MemoryStream();
            if (con.Data != null)
            {
                ms.Write(con.Data, 0, con.Data.GetLength(0));
            }

            byte[] data = null;
            Frame packet = null;
            Get getter;
            Frame frame;
            do
            {
                // get all parts
                getter = new Get();
                frame = new Frame(getter);
                comm.Send(frame.GetFrame());

                // wait for response 
                packet = new Frame();
                comm.Receive(ref data, packageSize);
                packet.SetFrame(data);

                data = null;
                if (packet.FrameType == Frame.enFrameType.SUCCESS)
                {
                    // got all parts
                    data = ((Response)packet.GetTheFrame()).Data;
                    if (data != null)
                    {
                        ms.Write(data, 0, data.GetLength(0));
                        return ms.ToArray();
                    }

                    return ms.ToArray();
                }

                if (packet.FrameType == Frame.enFrameType.CONTINUE)
                {
                    // not all parts - continue
                    data = ((Continue)packet.GetTheFrame()).Data;
                    ms.Write(data, 0, data.GetLength(0));
                }

                // cancel?
                if (proc.CurrentProgress.Cancel)
                {
                    return null;
                }

            }
            while (packet.FrameType == Frame.enFrameType.CONTINUE);
 
            // Any reply other than SUCCESS or CONTINUE, such as an error code, ends the loop and
            // yields null.
            return null; // aborted
        } 

        /// <summary>
        /// Sends one named Get and waits for the outcome. CONTINUE hands over to GetAllPackages,
        /// SUCCESS returns the response data, and a listed error code or NONE returns null. Any
        /// other frame type makes the loop wait for another frame. A null or empty name throws
        /// ArgumentException before anything is sent.
        /// </summary>
        private byte[] Get(string name)
        {
            if ((name == null) || (name.Length == 0))
            {
                throw new ArgumentException("No name specified");
            }

            Get get = null;  
            if (! ConnectID) {
                // nothing to send
                get = new Get((byte)Frame.enHeaderId.NAME, name + '\0', true);
            }
            else
            {

                // send dummy data
                byte[] b = new byte[4];
                // The Connection-Id header is placed before Name in the same request.
                get = new Get((byte)Frame.enHeaderId.CONNECTION_ID, b, 
                               (byte)Frame.enHeaderId.NAME, name + '\0', true);
            }

            Frame frame = new Frame(get);
            comm.Send(frame.GetFrame());

            // wait for response 
            Frame packet = new Frame();
            byte[] data = null;
            do
            {
                comm.Receive(ref data, packageSize);
                packet.SetFrame(data);

                if (packet.FrameType == Frame.enFrameType.CONTINUE)
                {
                    // get parts
                    return GetAllPackages((Continue)packet.GetTheFrame());
                }
                if (packet.FrameType == Frame.enFrameType.SUCCESS)
                {
                    // Data is returned as the response carries it, so a null there reaches callers
                    // the same way as a refusal.
                    return ((Response)packet.GetTheFrame()).Data;
                }
            }
            // A frame typed NONE is in the stop list as well, so it ends the wait instead of
            // leading to another Receive.
            while (
                    (packet.FrameType != Frame.enFrameType.ABORT) &&
                    (packet.FrameType != Frame.enFrameType.FORBIDDEN) &&
                    (packet.FrameType != Frame.enFrameType.NOT_FOUND) &&
                    (packet.FrameType != Frame.enFrameType.NOT_IMPLEMENTED) &&
                    (packet.FrameType != Frame.enFrameType.NOT_MODIFIED) &&
                    (packet.FrameType != Frame.enFrameType.SERVICE_UNAVAILABLE) &&
                    (packet.FrameType != Frame.enFrameType.SERVER_ERROR) &&
                    (packet.FrameType != Frame.enFrameType.BAD_REQUEST) &&
                    (packet.FrameType != Frame.enFrameType.NONE)
                  );
            return null; // aborted
        } 

        /// <summary>
        /// Walks a slash-separated path one folder per request. The text before the first slash is
        /// sent as a name, and on SUCCESS the rest is handled by a recursive call. "telecom/pb"
        /// sends telecom, then pb, while "a/" stops after a because the remainder is empty.
        /// NOT_FOUND or any other non-success reply returns false, leaving the device at whatever
        /// folder the earlier steps reached.
        /// </summary>
        private bool SetPath(string path)
        {
            if ((path == null) || (path.Length == 0))
            {
                throw new ArgumentException("Path can't be empty");
            }

            string dir = "";
            if (path.IndexOf("/", 0) >= 0)
            {
                dir = path.Substring(0, path.IndexOf("/", 0));
                // The length argument covers everything after the slash: for "telecom/pb", index 7
                // gives Substring(8, 2), which is "pb".
                path = path.Substring(path.IndexOf("/", 0) + 1,
                                      path.Length - 1 - path.IndexOf("/", 0));
            }
            else
            {
                dir = path;
                path = "";
            }
            SetPath setpath = null;
            if (!ConnectID)
            {
                // Encoding.Unicode is UTF-16 little-endian, and the NUL is encoded together with
                // the folder name.
                setpath = new SetPath(Encoding.Unicode.GetBytes(dir + '\0'));
            }
            else
            {
                // send dummy data
                byte[] b = new byte[4];
                // Same folder name, preceded by the four-byte Connection-Id value.
                setpath = new SetPath(b, Encoding.Unicode.GetBytes(dir + '\0'));
            }

            Frame frame = new Frame(setpath);
            comm.Send(frame.GetFrame());

            // wait for response 
            Frame packet = new Frame();
            byte[] data = null;
            comm.Receive(ref data, packageSize);
            packet.SetFrame(data);

            if (packet.FrameType == Frame.enFrameType.NOT_FOUND)
                return false;

            else if (packet.FrameType == Frame.enFrameType.SUCCESS)
            {
                if (path.Length == 0)
                    return true;

                return SetPath(path);
            }
            return false;
        }


        /// <summary>
        /// Sends a SetPath with no folder name, with or without the Connection-Id header as
        /// ConnectID says, and reports whether the reply was SUCCESS.
        /// </summary>
        private bool RootPath()
        {
            SetPath setpath = null;
            if (!ConnectID)
            {
                // send nothing
                setpath = new SetPath();
            }
            else
            {
                // send dummy data
                byte[] b = new byte[4];       
                setpath = new SetPath(b, null);
            }
            Frame frame = new Frame(setpath);
            comm.Send(frame.GetFrame());

            // wait for response 
            Frame packet = new Frame();
            byte[] data = null;
            comm.Receive(ref data, packageSize);
            packet.SetFrame(data);

            if (packet.FrameType == Frame.enFrameType.SUCCESS)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws only when already CONNECTED. From DISCONNECTED or ERROR it sends a new Connect
        /// carrying the service name as ASCII bytes.
        /// </summary>
        public bool Connect(string strService)
        {
            if (status == enStatus.CONNECTED)
            {
                throw new Exception("Already connected");
            }
            status = enStatus.CONNECTING;

            Connect connect = new Connect((byte)Frame.enOpVersion.VERSION, 
                                          Frame.MAX_PACKAGE_SIZE + 5, 
                                          ASCIIEncoding.ASCII.GetBytes(strService));
            Frame frame = new Frame(connect);
            comm.Send(frame.GetFrame());

            // wait for response
            Frame packet = new Frame();
            byte[] data = null;
            comm.Receive(ref data, packageSize);
            packet.SetFrame(data);
            if (packet.FrameType == Frame.enFrameType.SUCCESS)
            {
                // The reply's announced size plus 5 becomes the Receive limit for all later
                // requests, so an announced 1024 gives 1029. The Connect reply itself is still
                // received with the previous limit, which is 8192 on first use.
                packageSize = ((Response)packet.GetTheFrame()).PackageSize + 5;
                proc.CurrentProgress.SetStatusMessage("", "Connected");
                status = enStatus.CONNECTED;
                return true;
            }

            // not connected
            status = enStatus.ERROR;    
            // The status is left at ERROR, which still allows another Connect or a Disconnect.
            proc.Framework.CreateErrorItem("",
                                           "Failed to connect to service " + strService, 
                                           ErrorClass.EC_ERROR,
                                           ErrorSeverity.ES_MAJOR);
            return false;
        }
        /// <summary>
        /// Only DISCONNECTED is refused, so a session left in ERROR can still be closed. SUCCESS
        /// sets DISCONNECTED, which lets Connect run again.
        /// </summary>
        public bool Disconnect()
        {
            if (status == enStatus.DISCONNECTED)
                throw new Exception("Already disconnected");
            // Abort's result is ignored. Its reply is read inside Abort, so the Receive below gets
            // the disconnect reply.
            Abort();
            status = enStatus.DISCONNECTING;
            comm.Send(new Frame().GetDisconnect().GetFrame());

            // wait for response 
            Frame packet = new Frame();
            byte[] data = null;
            comm.Receive(ref data, packageSize);
            packet.SetFrame(data);

            if (packet.FrameType == Frame.enFrameType.SUCCESS)
            {
                status = enStatus.DISCONNECTED;
                return true;
            }

            // not connected?
            status = enStatus.ERROR;
            // The status stays ERROR, so a later Disconnect or Connect is still accepted.
            proc.Framework.CreateErrorItem("",
                                            "Failed to disconnect",
                                            ErrorClass.EC_ERROR,
                                            ErrorSeverity.ES_MAJOR);
            return false;
        }
       
        /// <summary>
        /// Sends an Abort frame and reads one reply; it returns true only for SUCCESS.
        /// </summary>
        private bool Abort()
        {
            comm.Send(new Frame().GetAbort().GetFrame());

            // wait for response 
            Frame packet = new Frame();
            byte[] data = null;
            comm.Receive(ref data, packageSize);
            packet.SetFrame(data);

            if (packet.FrameType == Frame.enFrameType.SUCCESS)
            {

                return true;
            }
            return false;
        }
    }
}
