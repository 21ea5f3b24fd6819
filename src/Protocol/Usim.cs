using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using TULP2G.Output;
using TULP2G.Input;
using TULP2G.Interface;
using TULP2G.Toolkit;

namespace TULP2G.Protocol
{
  /// <summary>
  /// This file contains the implementation of the <see cref="Usim"/> class.
  /// </summary>

  /// <summary>
  /// Provides access to the files of a USIM application.
  /// </summary>
  /// <remarks>
  /// <para>Documents used to create this class: ETSI TS 102 221, ETSI TS 131 102, ETSI TS 131 111, ETSI TS 131 103</para>
  /// </remarks>
  ///
  public class Usim: Uicc
  {
    #region  Public methods

    /// <summary>
    /// Gets the list of known UMTS files
    /// </summary>
    public Hashtable UmtsFiles
    {
      get{return _umtsFiles;}
    }
    /// <summary>
    /// Gets the data type of the files read from the card
    /// </summary>
    public override string DataType{get {return "ETSI_131_102_FILE";}}

    #endregion

    #region "Private fields"

    private List<AccessCondition> _keyReferenceValues;
    private Hashtable _umtsFiles = new Hashtable();

    #endregion
    #region "Constructors"

    internal Usim(Uicc uicc): base(uicc)
    {
      // The key references are copied only when the source is a Usim that already loaded them, so
      // both objects keep separate lists.
      var sim = uicc as Usim;
      if ((sim != null) && (sim._keyReferenceValues != null))
      {
        // A new list is built so a change to one object's list does not reach the other.
        _keyReferenceValues = new List<AccessCondition>(sim._keyReferenceValues);
      }
    }

    /// <summary>
    /// Creates a new <see cref="Usim"/> object
    /// </summary>
    public Usim()
    {
    }

    #endregion

    #region "Private methods"

    /// <summary>
    /// Creates a list of all files
    /// </summary>
    protected override void CreateFileList()
    {
      // The base list is filled first; the AddToUiccFiles calls below go on from it.
      base.CreateFileList();
      AddToUiccFiles("EFDIR", "3F00/2F00");
      AddToUiccFiles("EFPL", "3F00/2F05");
      AddToUiccFiles("EFARR", "3F00/2F06");

      AddToUiccFiles("DFTELECOM", "3F00/7F10");
      AddToUiccFiles("EFTELECOMARR", "3F00/7F10/2F06");
      AddToUiccFiles("EFADN", "3F00/7F10/6F3A");
      AddToUiccFiles("EFFDN", "3F00/7F10/6F3B");
      AddToUiccFiles("EFSMS", "3F00/7F10/6F3C");
      AddToUiccFiles("EFECCP", "3F00/7F10/6F4F");
      AddToUiccFiles("EFMSISDN", "3F00/7F10/6F40");
      AddToUiccFiles("EFSMSP", "3F00/7F10/6F42");
      AddToUiccFiles("EFSMSS", "3F00/7F10/6F43");
      AddToUiccFiles("EFLND", "3F00/7F10/6F44");
      AddToUiccFiles("EFSMSR", "3F00/7F10/6F47");
      AddToUiccFiles("EFSDN", "3F00/7F10/6F49");
      AddToUiccFiles("EFEXT1", "3F00/7F10/6F4A");
      AddToUiccFiles("EFEXT2", "3F00/7F10/6F4B");
      AddToUiccFiles("EFEXT3", "3F00/7F10/6F4C");
      AddToUiccFiles("EFBDN", "3F00/7F10/6F4D");
      AddToUiccFiles("EFEXT4", "3F00/7F10/6F4E");
      AddToUiccFiles("SUME", "3F00/7F10/6F54");

      AddToUiccFiles("DFGRAPHICS", "3F00/7F10/5F50");
      AddToUiccFiles("EFIMG", "3F00/7F10/5F50/4F20");
      // Paths ending in "XX" are placeholders; their real ids come from EFIMG, EFPBR or EFTPRK at
      // run time.
      AddToUiccFiles("EFIIDFn", "3F00/7F10/5F50/4FXX");

      AddToUiccFiles("DFPHONEBOOK", "3F00/7F10/5F3A");
      AddToUiccFiles("EFPBR", "3F00/7F10/5F3A/4F30");
      AddToUiccFiles("EFIAP", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFPHONEBOOKADN", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFPHONEBOOKEXT1", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFPBC", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFGRP", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFAAS", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFGAS", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFANR", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFSNE", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFCCP1", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFUID", "3F00/7F10/5F3A/4FXX");
      AddToUiccFiles("EFPSC", "3F00/7F10/5F3A/4F22");
      AddToUiccFiles("EFCC", "3F00/7F10/5F3A/4F23");
      AddToUiccFiles("EFPUID", "3F00/7F10/5F3A/4F24");
      AddToUiccFiles("EFEMAIL", "3F00/7F10/5F3A/4FXX");

      AddToUiccFiles("DFMULTIMEDIA", "3F00/7F10/5F3B");
      AddToUiccFiles("EFMML", "3F00/7F10/5F3B/4F47");
      AddToUiccFiles("EFMMDF", "3F00/7F10/5F3B/4F48");

      // Hashtable.Add throws on a duplicate key, so each name may be added to this list only once.
      AddToUsimFileList("DFPHONEBOOK", "7FFF/5F3A");
      AddToUsimFileList("EFUID", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFPSC", "7FFF/5F3A/4F22");
      AddToUsimFileList("EFCC", "7FFF/5F3A/4F23");
      AddToUsimFileList("EFPUID", "7FFF/5F3A/4F24");
      AddToUsimFileList("EFPBR", "7FFF/5F3A/4F30");
      AddToUsimFileList("EFCCP1", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFIAP", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFADN", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFEXT1", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFPBC", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFGRP", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFAAS", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFGAS", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFANR", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFSNE", "7FFF/5F3A/4FXX");
      AddToUsimFileList("EFEMAIL", "7FFF/5F3A/4FXX");

      AddToUsimFileList("DFGSM-ACCESS", "7FFF/5F3B");
      AddToUsimFileList("EFKc", "7FFF/5F3B/4F20");
      AddToUsimFileList("EFKcGPRS", "7FFF/5F3B/4F52");
      AddToUsimFileList("EFCPBCCH", "7FFF/5F3B/4F63");
      AddToUsimFileList("EFinvSCAN", "7FFF/5F3B/4F64");

      AddToUsimFileList("DFMExE", "7FFF/5F3C");
      AddToUsimFileList("EFMExE-ST", "7FFF/5F3C/4F40");
      AddToUsimFileList("EFORPK", "7FFF/5F3C/4F41");
      AddToUsimFileList("EFARPK", "7FFF/5F3C/4F42");
      AddToUsimFileList("EFTPRK", "7FFF/5F3C/4F43");
      AddToUsimFileList("EFTKCDF", "7FFF/5F3C/4FXX");

      AddToUsimFileList("DFSoSLA", "7FFF/5F70");
      AddToUsimFileList("DFSAT", "7FFF/5F70/4F30");
      AddToUsimFileList("DFSLL", "7FFF/5F70/4F31");

      AddToUsimFileList("DFWLAN", "7FFF/5F40");
      AddToUsimFileList("EFPseudo", "7FFF/5F40/4F41");
      AddToUsimFileList("EFUPLMMWLAN", "7FFF/5F40/4F42");
      AddToUsimFileList("EFOPLMMWLAN", "7FFF/5F40/4F43");
      AddToUsimFileList("EFUSSIDL", "7FFF/5F40/4F44");
      AddToUsimFileList("EFOSSIDL", "7FFF/5F40/4F45");
      AddToUsimFileList("EFWRI", "7FFF/5F40/4F46");

      AddToUsimFileList("EFLI", "7FFF/6F05");
      AddToUsimFileList("EFARR", "7FFF/6F06");
      AddToUsimFileList("EFIMSI", "7FFF/6F07");
      AddToUsimFileList("EFKeys", "7FFF/6F08");
      AddToUsimFileList("EFKeysPS", "7FFF/6F09");
      AddToUsimFileList("EFDCK", "7FFF/6F2C");
      AddToUsimFileList("EFHPPLMN", "7FFF/6F31");
      AddToUsimFileList("EFCNL", "7FFF/6F32");
      AddToUsimFileList("EFACMmax", "7FFF/6F37");
      AddToUsimFileList("EFUST", "7FFF/6F38");
      AddToUsimFileList("EFACM", "7FFF/6F39");
      AddToUsimFileList("EFFDN", "7FFF/6F3B");
      AddToUsimFileList("EFSMS", "7FFF/6F3C");
      AddToUsimFileList("EFGID1", "7FFF/6F3E");
      AddToUsimFileList("EFGID2", "7FFF/6F3F");
      AddToUsimFileList("EFMSISDN", "7FFF/6F40");
      AddToUsimFileList("EFPUCT", "7FFF/6F41");
      AddToUsimFileList("EFSMSP", "7FFF/6F42");
      AddToUsimFileList("EFSMSS", "7FFF/6F43");
      AddToUsimFileList("EFCBMI", "7FFF/6F45");
      AddToUsimFileList("EFSPN", "7FFF/6F46");
      AddToUsimFileList("EFSMSR", "7FFF/6F47");
      AddToUsimFileList("EFCBMID", "7FFF/6F48");
      AddToUsimFileList("EFSDN", "7FFF/6F49");
      AddToUsimFileList("EFEXT2", "7FFF/6F4B");
      AddToUsimFileList("EFEXT3", "7FFF/6F4C");
      AddToUsimFileList("EFBDN", "7FFF/6F4D");
      AddToUsimFileList("EFEXT5", "7FFF/6F4E");
      AddToUsimFileList("EFCBMIR", "7FFF/6F50");
      AddToUsimFileList("EFEXT4", "7FFF/6F55");
      AddToUsimFileList("EFEST", "7FFF/6F56");
      AddToUsimFileList("EFACL", "7FFF/6F57");
      AddToUsimFileList("EFCMI", "7FFF/6F58");
      AddToUsimFileList("EFSTART-HFN", "7FFF/6F5B");
      AddToUsimFileList("EFTRESHOLD", "7FFF/6F5C");
      AddToUsimFileList("EFPLMNwAcT", "7FFF/6F60");
      AddToUsimFileList("EFOPLMNwAcT", "7FFF/6F61");
      AddToUsimFileList("EFHPLMNwAcT", "7FFF/6F62");
      AddToUsimFileList("EFEHPLMN", "7FFF/6FD9");
      AddToUsimFileList("EFPSLOCI", "7FFF/6F73");
      AddToUsimFileList("EFACC", "7FFF/6F78");
      AddToUsimFileList("EFFPLMN", "7FFF/6F7B");
      AddToUsimFileList("EFLOCI", "7FFF/6F7E");
      AddToUsimFileList("EFICI", "7FFF/6F80");
      AddToUsimFileList("EFOCI", "7FFF/6F81");
      AddToUsimFileList("EFICT", "7FFF/6F82");
      AddToUsimFileList("EFOTC", "7FFF/6F83");
      AddToUsimFileList("EFAD", "7FFF/6FAD");
      AddToUsimFileList("EFeMLPP", "7FFF/6FB5");
      AddToUsimFileList("EFAAeM", "7FFF/6FB6");
      AddToUsimFileList("EFECC", "7FFF/6FB7");
      AddToUsimFileList("EFHiddenkey", "7FFF/6FC3");
      AddToUsimFileList("EFNETPAR", "7FFF/6FC4");
      AddToUsimFileList("EFPNN", "7FFF/6FC5");
      AddToUsimFileList("EFOPL", "7FFF/6FC6");
      AddToUsimFileList("EFMBDN", "7FFF/6FC7");
      AddToUsimFileList("EFEXT6", "7FFF/6FC8");
      AddToUsimFileList("EFMBI", "7FFF/6FC9");
      AddToUsimFileList("EFMWIS", "7FFF/6FCA");
      AddToUsimFileList("EFCFIS", "7FFF/6FCB");
      AddToUsimFileList("EFEXT7", "7FFF/6FCC");
      AddToUsimFileList("EFSPDI", "7FFF/6FCD");
      AddToUsimFileList("EFMMSN", "7FFF/6FCE");
      AddToUsimFileList("EFEXT8", "7FFF/6FCF");
      AddToUsimFileList("EFMMSICP", "7FFF/6FD0");
      AddToUsimFileList("EFMMSUP", "7FFF/6FD1");
      AddToUsimFileList("EFMMSUCP", "7FFF/6FD2");
      AddToUsimFileList("EFNIA", "7FFF/6FD3");
      AddToUsimFileList("EFCCP2", "7FFF/6F4F");
      AddToUsimFileList("EFVGCS", "7FFF/6FB1");
      AddToUsimFileList("EFVGCSS", "7FFF/6FB2");
      AddToUsimFileList("EFVBS", "7FFF/6FB3");
      AddToUsimFileList("EFVBSS", "7FFF/6FB4");
      AddToUsimFileList("EFVGCSCA", "7FFF/6FD4");
      AddToUsimFileList("EFVBSCA", "7FFF/6FD5");
      AddToUsimFileList("EFGBAP", "7FFF/6FD6");
      AddToUsimFileList("EFMSK", "7FFF/6FD7");
      AddToUsimFileList("EFMUK", "7FFF/6FD8");
      AddToUsimFileList("EFGBANL", "7FFF/6FDA");
    }

    /// <summary>
    /// Retrieves the Access Conditions (CHV/KEY's) that are required to access the file located
    /// under the currently selected directory/application (<base cref="MF"/>)
    /// </summary>
    public List<AccessCondition> GetKeyReferenceValues()
    {
      // If the KeyReferenceValues have not yet been determined
      if (_keyReferenceValues == null)
      {
        //Then Select the MF
        ISelectFileResponse selectFileResponse = null;
        // The MF is selected only the first time; the key references are taken from its FCP and
        // kept for later calls.
        SelectFile(GetUiccFileId("MF"), ref selectFileResponse);

        //And retrieve them from the Select command response.
        _keyReferenceValues = (selectFileResponse as UsimSelectFileResponse).KeyReferenceValues;
      }

      // This returns the cached list itself, so a caller that changes it changes what later calls
      // see.
      return _keyReferenceValues;
    }

    /// <summary>
    /// Add the file, with the specified path and filename, to the list off possible files that could be on the phone.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="file">The path of the file.</param>
    private void AddToUsimFileList(String fileName, String file)
    {
      _umtsFiles.Add(fileName, file);
    }

    private string GetUmtsFileId(string fileName)
    {
      return (string)_umtsFiles[fileName];
    }

    #endregion

    #region "Public methods"

    /// <summary>
    /// Reads all known files from the card (ISIM/USIM).
    /// </summary>
    /// <param name="files">The files.</param>
    /// <param name="progress">The progress.</param>
    /// <param name="deviceHash">The device hash.</param>
    public void ReadFiles(Hashtable files, Progress progress, DeviceHash deviceHash)
    {
      IDictionaryEnumerator enumerator = files.GetEnumerator();

      while ((enumerator.MoveNext()) && (!progress.Cancel))
      {
        // The step counter goes up for every entry, skipped ones too, so progress matches the
        // table size.
        progress.CurrentStep += 1;
        // Placeholder paths are skipped here; ReadUiccXxFiles and ReadUsimXxFiles read them.
        if (!((string)enumerator.Value).EndsWith("XX"))
        {
          progress.SetStatusMessage("TULP2G.Protocol.SIM.ReadFiles", "Reading " + (string)enumerator.Value + " (" + (string)enumerator.Key + ")");

          string strfile = (string)enumerator.Value;

          try
          {
            ISelectFileResponse selectFileResponse = null;
            // The file is selected first so that a missing file is skipped before it is read.
            SelectFile(strfile, ref selectFileResponse);

            if (selectFileResponse != null)
            {
              // The inner read gets its own Progress, so its status messages do not replace the
              // loop's.
              ReadFile(new Progress(), strfile, deviceHash);
            }
          }
          catch (FrameworkException fex)
          {
            // Only a cancel stops the loop; any other failure leaves this one file out and the
            // loop goes on.
            if (fex.Severity == ErrorSeverity.CommandCanceled)
            {
              throw;
            }
          }
        }
      }
    }

    /// <summary>
    /// Retrieves the number of attempts the verification of the PIN code can still be retried
    /// </summary>
    /// <param name="accessCondition">The access condition.</param>
    public byte GetNumberOfVerifyPinRetriesLeft(AccessCondition accessCondition)
    {
      // A VERIFY with LC = 0 and no data sends no PIN, so it costs no try; the card just reports
      // the counter.
      byte[] command = new byte[5];
      byte[] response = new byte[2];
      command[0] = GetClassByte(Ins.Verify);      // CLA. Class of the command
      command[1] = (byte)Ins.Verify;    // INS. Instruction code of the command
      command[2] = 0x00;    // P1. Must be 00
      command[3] = (byte)accessCondition; // P2. Reference of the PIN to present
      command[4] = 0x00;    // LC. Length of the subsequent PIN value field

      try
      {
        // Send APDU to SIM
        _communicationPlugin.Send(command);

        // Receive response data from SIM
        _communicationPlugin.Receive(ref response, 2);
      }
      catch (FrameworkException fex)
      {
        if (fex.Severity == ErrorSeverity.CommandCanceled)
        {
          throw;
        }
      }

      //Returns the amount of PIN verification attempt left
      if (response[0] == 0x63)
      {
        return (byte)(response[1] & 0x0F);
      }

      return 0;
    }

    /// <summary>
    /// Verifies the valididy of the specified PIN code.
    /// </summary>
    /// <param name="accessCondition">The access condition.</param>
    /// <param name="pin">The PIN code.</param>
    public void VerifyPin(AccessCondition accessCondition, byte[] pin)
    {
        byte[] command = new byte[13];
      byte[] response = new byte[2];
      command[0] = GetClassByte(Ins.Verify);      // CLA. Class of the command
      command[1] = (byte)Ins.Verify;    // INS. Instruction code of the command
      command[2] = 0x00;    // P1. Must be 00
      command[3] = (byte)accessCondition; // P2. Reference of the PIN to present
      command[4] = 0x08;    // LC. Length of the subsequent PIN value field

      // Parse PIN to 'DATA' field
      for (int i = 0; i < 8; i++)
      {
        if (i < pin.GetLength(0))
        {
          command[5 + i] = pin[i];
        }
        else
        {
          command[5 + i] = 0xFF;
        }
      }

      try
      {
        // Send APDU to SIM
        _communicationPlugin.Send(command);

        // Receive response data from SIM
        _communicationPlugin.Receive(ref response, 2);

        // Check if communication succeeds
        if ((response[0] != 0x90) && (response[0] != 0x91))
        {
          // A wrong PIN only shows a warning and returns without an exception, so the caller
          // cannot tell failure from success.
          if ((response[0] == 0x63) && ((response[1] & 0xF0) == 0xC0))
          {
            int triesleft = response[1] & 0x0F;

            MessageBox.Show(Framework.GetLocalizedString("TULP2G.Protocol.SIM.PinNotCorrect", "PIN code not correct, please enter the correct PIN code. " + triesleft + " Attempts left."), Framework.GetLocalizedString("TULP2G.Protocol.SIM.InvalidPinCode", "Invalid PIN code"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0);
          }
          else
          {
            UmtsStatusConditionDescription sce = UmtsStatusCondition.GetInstance(Framework).GetStatusConditionDescription(response);
            throw new UmtsSimProtocolException("TULP2G.Protocol.SIM.VerifyPin", sce.Message, sce.ErrorClass, sce.ErrorSeverity, response);
          }
        }
      }
      catch (UmtsSimProtocolException umex)
      {
        // Other card errors are thrown again, and so is a cancel.
        if ((umex.Severity == ErrorSeverity.CommandCanceled) || ((response[0] != 0x90) && (response[0] != 0x91) && (response[0] != 0x9F)))
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Selects the file with the specified ID.
    /// </summary>
    /// <param name="id">The file ID.</param>
    /// <param name="selectFileResponse">The response from the SIM.</param>
    public override void SelectFile(byte[] id, ref ISelectFileResponse selectFileResponse)
    {
      selectFileResponse = null;
      byte[] response = null;
      try
      {
        byte P1 = 0x00; // Select MF, DF or EF
        byte P2 = 0x00; // First or only occurrence

        // Check if a File Id or a path is supplied
        if (id.Length == 2) // ID
        {
          P1 = 0x00; // Select MF, DF or EF
          P2 = 0x04; // Return FCP template
        }
        else if (id.Length > 2) // Path
        {
          P1 = 0x04; // Select by DF name
          P2 = 0x04; // Return FCP template
        }

        var command = new byte[5 + id.Length];
        response = new byte[2];
        byte i = 0;
        command[i++] = GetClassByte(Ins.SelectFile);// CLA. Class of the command
        command[i++] = (byte)Ins.SelectFile;// INS. Instruction code of the command
        command[i++] = P1;  // P1. Selection characteristics
        command[i++] = P2;  // P2. Selection control parameters
        command[i++] = (byte)(id.Length); // LC. Number of bytes of file ID

        // Add FileIDs
        foreach (byte fileIdByte in id)
        {
          command[i++] = fileIdByte; // DATA. File ID or Path.
        }

        // Send APDU to SIM
        _communicationPlugin.Send(command);

        // Receive response data from SIM
        _communicationPlugin.Receive(ref response, 2);

        // Check if default error codes 9000 or 91xx is returned
        if ((response[0] != 0x90) && (response[0] != 0x91) && (response[0] != 0x9F) && (response[0] != 0x61))
        {
          UmtsStatusConditionDescription sce = UmtsStatusCondition.GetInstance(Framework).GetStatusConditionDescription(response);
          throw new UmtsSimProtocolException("TULP2G.Protocol.SIM.SelectionError", sce.Message + Framework.GetLocalizedString("TULP2G.Protocol.SIM.FileID", "; File ID=") + ConvertBits.HexBytes2HexString(id), sce.ErrorClass, sce.ErrorSeverity, response);
        }

        // If "command available"
        command = new byte[5];
        // Construct GET RESPONSE command
        command[0] = GetClassByte(Ins.GetResponse);// CLA. Class of the command
        command[1] = (byte)Ins.GetResponse;  // INS. Instruction code of the command
        command[2] = 0x00;  // P1. Must be 00
        command[3] = 0x00;  // P2. Must be 00
        // The second status byte of the SELECT gives the number of bytes the card holds; GET
        // RESPONSE asks for exactly that many.
        command[4] = response[1]; // LC. Number of byted in response

        // Send command
        _communicationPlugin.Send(command);

        // Receive response
        response = new byte[command[4] + 2];
        _communicationPlugin.Receive(ref response, command[4] + 2);

        // A 6C status means the card asked for a different length; the GET RESPONSE is sent again
        // with the length the card gave in the second byte.
        if ((response != null) && (response.Length >= 2) && (response[0] == 0x6C))
        {
          // Construct GET RESPONSE command
          command[0] = GetClassByte(Ins.GetResponse);// CLA. Class of the command
          command[1] = (byte)Ins.GetResponse;// INS. Instruction code of the command
          command[2] = 0x00;// P1. Must be 00
          command[3] = 0x00;// P2. Must be 00
          command[4] = response[1];// LC. Number of byted in response

          // Send command
            _communicationPlugin.Send(command);

          // Receive response directly
          response = new byte[command[4] + 2];
          _communicationPlugin.Receive(ref response, command[4] + 2);
        }

        // Return the requested file
        selectFileResponse = UsimSelectFileResponse.Parse(response);

        // Check DF
        if (((id[0] == 0x7F) && (id[1] == 0xFF)) || ((id.Length > 2) && ((selectFileResponse as UsimSelectFileResponse).UsimFileType == UsimFileType.DfOrAdf)))
        {
          CurrentDf[0] = 0x7F;
          CurrentDf[1] = 0xFF;
        }
        else if ((id.Length == 2) && ((selectFileResponse as UsimSelectFileResponse).UsimFileType == UsimFileType.DfOrAdf))
        {
          CurrentDf[0] = selectFileResponse.FileIdentifier[0];
          CurrentDf[1] = selectFileResponse.FileIdentifier[1];
        }
      }
      catch (FrameworkException fex)
      {
        // A failed selection is passed on unless the status was success; in that case the caller
        // gets a null or partly set response.
        if ((fex.Severity == ErrorSeverity.CommandCanceled) || ((response[0] != 0x90) && (response[0] != 0x91) && (response[0] != 0x9F)))
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Reads the graphic and phonebook files from the UICC.
    /// </summary>
    /// <param name="progress">The progress.</param>
    /// <param name="deviceHash">The device hash</param>
    internal void ReadUiccXxFiles(Progress progress, DeviceHash deviceHash)
    {
    // Read the IIDF files
      ReadGraphicFiles(progress, deviceHash);
    // Read the Phone book
        ReadPhonebookFiles(progress, GetUiccFileId("EFPBR"), GetUiccFileId("DFPHONEBOOK"), deviceHash);
    }

    /// <summary>
    /// This method reads the Phonebook files from the SIM card.
    /// </summary>
    /// <param name="progress">The progress.</param>
    /// <param name="deviceHash">The device hash.</param>
    internal void ReadUsimXxFiles(Progress progress, DeviceHash deviceHash)
    {
      ReadPhonebookFiles(progress, GetUmtsFileId("EFPBR"), GetUmtsFileId("DFPHONEBOOK"), deviceHash);
      ReadUsimTkcdfFile(progress, deviceHash);
    }

    private void ReadUsimTkcdfFile(Progress progress, DeviceHash deviceHash)
    {
      try
      {
        // EFTPRK is read first because bytes 3 and 4 of its data give the file id of the key file
        // under DFMExE.
        if (FileExists(GetUmtsFileId("EFTPRK")) && (!progress.Cancel))
        {
          byte[] fileData = null;
          ReadFile(new Progress(), GetUmtsFileId("EFTPRK"), ref fileData, deviceHash);
          // At least five bytes are needed before bytes 3 and 4 can be indexed; shorter data reads
          // no key file.
          if ((fileData != null) && (fileData.Length >= 5))
          {
            var arr = new byte[2];
            arr[0] = fileData[3];
            arr[1] = fileData[4];
            // The key file path is DFMExE plus the two bytes in hex, for example "7FFF/5F3C" + "/"
            // + "4F50".
            string strIndex = GetUmtsFileId("DFMExE") + "/" + ConvertBits.HexBytes2HexString(arr);
            progress.SetStatusMessage("TULP2G.Protocol.SIM.ReadTkcdFile", "Reading " + strIndex + " (EFTKCDF)");
            ReadFile(progress, strIndex, deviceHash);
          }
        }
      }
      catch (FrameworkException fex)
      {
        if (fex.Severity == ErrorSeverity.CommandCanceled)
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Loads the EFPBR and reads all the phonebook files mentioned in the PBR
    /// </summary>
    /// <param name="progress">The progress.</param>
    /// <param name="efPbr">The ef PBR.</param>
    /// <param name="phonebookDirectoryId">The phonebook directory id.</param>
    /// <param name="deviceHash">The device hash.</param>
    private void ReadPhonebookFiles(Progress progress, string efPbr, string phonebookDirectoryId, DeviceHash deviceHash)
    {
      try
      {
        // Test if the EFPBR exists
        if ((FileExists(efPbr)) && (!progress.Cancel))
        {
          byte[] fileHeaderPbrFile = null;
          byte[] fileDataPbrFile = null;
          ReadFile(progress, efPbr, ref fileDataPbrFile, ref fileHeaderPbrFile, deviceHash);

          // An empty PBR gives no phonebook item, but a PBR with records always yields one
          // serialized list, even if some files fail.
          if ((fileDataPbrFile != null) && (fileDataPbrFile.Length != 0))
          {
            // Parse PBR file          
            var pbrLinearFixedStructure = UsimSelectFileResponse.Parse(fileHeaderPbrFile);
            var arrPhonebooks = new System.Collections.Generic.List<Phonebook>(pbrLinearFixedStructure.NumberOfRecords);
            var recordPbrFile = new byte[pbrLinearFixedStructure.RecordLength];

            for (var i = 0; i < pbrLinearFixedStructure.NumberOfRecords; i++)
            {
                // Record i starts at i * RecordLength; with a 40-byte record, record 2 starts at
                // byte 80.
                Array.Copy(fileDataPbrFile, i * pbrLinearFixedStructure.RecordLength, recordPbrFile, 0, pbrLinearFixedStructure.RecordLength);
              // Every record is copied into the same buffer, so Parse must not keep a reference to
              // it.
              Phonebook pb = Phonebook.Parse(recordPbrFile);
              foreach (PhonebookFile pbf in pb.PhonebookFiles)
              {
                string strIndex = phonebookDirectoryId + "/" + ConvertBits.HexBytes2HexString(pbf.Fid);
                progress.SetStatusMessage("TULP2G.Protocol.SIM.ReadPhonebookFiles", "Reading " + strIndex + " (" + Enum.GetName(typeof(PhonebookFileKind), pbf.PhonebookFileKind).ToUpper() + ")");
                byte[] phonebookHeader = null;
                byte[] phonebookData = null;
                  ReadFile(progress, strIndex, ref phonebookData, ref phonebookHeader, deviceHash);
                pbf.FileData = phonebookData;
                pbf.FileHeader = phonebookHeader;
              }

              arrPhonebooks.Add(pb);
            }

            // Serialize and add
            var ms = new MemoryStream();
            var bf = new BinaryFormatter();
            // A leading zero byte is written ahead of the BinaryFormatter stream, so any reader
            // must skip it before it deserializes.
            ms.WriteByte(0);
            bf.Serialize(ms, arrPhonebooks);
            // ToArray still works after Close on a MemoryStream, so the bytes are read after the
            // stream is closed.
            ms.Close();

            Framework.CreateItem("TULP2G.Protocol.SIM.Phonebook", ms.ToArray(), DataType, StorageTypes.Database, ItemTypes.Info);
          }
        }
      }
      catch (FrameworkException fex)
      {
        if (fex.Severity == ErrorSeverity.CommandCanceled)
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Reads the graphic files from the UICC.
    /// </summary>
    /// <param name="progress">The progress.</param>
    /// <param name="deviceHash">The device hash.</param>
    private void ReadGraphicFiles(Progress progress, DeviceHash deviceHash)
    {
      // EFIMG is read first; every image instance file it lists is read afterwards, and nothing
      // here runs when EFIMG is absent or the read is cancelled.
      if ((FileExists(GetUiccFileId("EFIMG"))) && (!progress.Cancel))
      {
        try
        {
          byte[] efimgdata = null;
          ReadFile(new Progress(), GetUiccFileId("EFIMG"), ref efimgdata, deviceHash);
          if ((efimgdata != null) && (efimgdata.Length != 0))
          {
            var fids = new System.Collections.Generic.List<int>(); // List of read files
            // The first byte of EFIMG gives the number of image descriptors; each descriptor takes
            // 9 bytes after that count byte: width, height, coding scheme, image instance file id
            // (2 bytes), offset and length.
            int numberOfFiles = efimgdata[0];
            var bytesTwo = new byte[2];
            for (int i = 0; i < numberOfFiles; i++)
            {
              // Bytes 3 and 4 of each descriptor are the file id. For descriptor 1 that gives
              // offsets 1 + 9 + 3 = 13 and 14.
              bytesTwo[0] = efimgdata[(1 + (9 * i)) + 3];
              bytesTwo[1] = efimgdata[(1 + (9 * i)) + 4];

              // Several descriptors may point to the same file, so each file id is read only once,
              // keyed on the two-byte value.
              if (!fids.Contains(ConvertBits.TwoBytes2Int(bytesTwo[0], bytesTwo[1])))
              {
                // The path is made from the hex of the two bytes, such as 4F01.
                string strIndex = GetUiccFileId("DFGRAPHICS") + "/" + ConvertBits.HexBytes2HexString(bytesTwo);
                progress.SetStatusMessage("TULP2G.Protocol.SIM.ReadGraphicFiles", "Reading " + strIndex + " (EFIIDF)");
                ReadFile(progress, strIndex, deviceHash);
                fids.Add(ConvertBits.TwoBytes2Int(bytesTwo[0], bytesTwo[1]));
              }
            }
          }
        }
        catch (FrameworkException fex)
        {
          if (fex.Severity == ErrorSeverity.CommandCanceled)
          {
            throw;
          }
        }
      }
    }

    /// <summary>
    /// Retrieves the number of attempts, to enter the correct PUK code, in order to change the current PIN Code.
    /// </summary>
    /// <param name="accessCondition">The access condition.</param>
    /// <returns></returns>
    internal byte GetNumberOfUnblockPinRetriesLeft(AccessCondition accessCondition)
    {
      // The same no-data probe used for VERIFY is done with UNBLOCK PIN to read the PUK counter.
      byte[] command = new byte[5];
      byte[] response = new byte[2];
      command[0] = GetClassByte(Ins.UnblockPin);    // CLA. Class of the command
      command[1] = (byte)Ins.UnblockPin;		// INS. Instruction code of the command
      command[2] = 0x00;		// P1. Must be 00
      command[3] = (byte)accessCondition;		// P2. Reference of the PIN to present
      command[4] = 0x00;    // LC. Length of the subsequent PIN value field

      try
      {
        // Send APDU to SIM
        _communicationPlugin.Send(command);

        // Receive response data from SIM
        _communicationPlugin.Receive(ref response, 2);
      }
      catch (FrameworkException fex)
      {
        if (fex.Severity == ErrorSeverity.CommandCanceled)
        {
          throw;
        }
      }

      // Returns the amount of PIN verification attempt left
      if (response[0] == 0x63)
      {
        return (byte)(response[1] & 0x0F);
      }

      return 0;
    }

    /// <summary>
    /// Unblocks the specified CHV code.
    /// </summary>
    /// <param name="advancedPinDialog">if set to <c>true</c> [advanced pin dialog].</param>
    /// <param name="accessCondition">The access condition.</param>
    /// <param name="newPin">The new PIN.</param>
    /// <param name="unblockPin">The unblock PIN (PUK).</param>
    internal void UnblockPin(bool advancedPinDialog, AccessCondition accessCondition, byte[] newPin, byte[] unblockPin)
    {
      // Data is 16 bytes: eight bytes of PUK, then eight bytes of new PIN padded with FF.
      byte[] command = new byte[21];
      byte[] response = new byte[2];
      command[0] = GetClassByte(Ins.UnblockPin);    // CLA. Class of the command
      command[1] = (byte)Ins.UnblockPin;		// INS. Instruction code of the command
      command[2] = 0x00;		// P1. Must be 00
      command[3] = (byte)accessCondition;		// P2. Reference of the PIN to present
      command[4] = 0x10;    // LC. Length of the subsequent PIN value field

      // The PUK must be exactly eight bytes and is not padded, unlike the new PIN.
      if (unblockPin.GetLength(0) != 8)
      {
        throw new FrameworkException("TULP2G.Protocol.SIM.UnblockLengthError", "Length of Unblock key for " + ((advancedPinDialog == false) ? Framework.GetLocalizedString("TULP2G.Protocol.SIM.Pin", "PIN") : ProtocolSIM.UsimPinName(accessCondition)) + " no equal to eight", ErrorClass.Protocol, ErrorSeverity.Warning);
      }

      // Parse unblock key to 'DATA' field
      for (int i = 0; i < 8; i++)
      {
        command[5 + i] = unblockPin[i];
      }

      // Parse new PIN to 'DATA' field
      for (int i = 0; i < 8; i++)
      {
        if (i < newPin.GetLength(0))
        {
          command[13 + i] = newPin[i];
        }
        else
        {
          command[13 + i] = 0xFF;
        }
      }

      try
      {
        // Send APDU to SIM
        _communicationPlugin.Send(command);

        // Receive response data from SIM
        _communicationPlugin.Receive(ref response, 2);

        // Check if communication succeeds
        if ((response[0] != 0x90) && (response[0] != 0x91))
        {
          if ((response[0] == 0x63) && ((response[1] & 0xF0) == 0xC0))
          {
            int triesleft = response[1] & 0x0F;

            MessageBox.Show(Framework.GetLocalizedString("TULP2G.Protocol.SIM.UnblockPinNotCorrect", "Unblock PIN not correct, please enter the correct unblock PIN. " + triesleft + " Attempts left."), Framework.GetLocalizedString("TULP2G.Protocol.SIM.InvalidPinCode", "Invalid PIN code"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, (MessageBoxOptions)0);
          }
          else
          {
            UmtsStatusConditionDescription sce = UmtsStatusCondition.GetInstance(Framework).GetStatusConditionDescription(response);
            throw new UmtsSimProtocolException("TULP2G.Protocol.SIM.UnblockPin", sce.Message, sce.ErrorClass, sce.ErrorSeverity, response);
          }
        }
      }
      catch (UmtsSimProtocolException umex)
      {
        // Any non-success status is thrown again, except the wrong-PUK case, which already
        // returned after its dialog.
        if ((umex.Severity == ErrorSeverity.CommandCanceled) || ((response[0] != 0x90) && (response[0] != 0x91)))
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Gets the class byte.
    /// </summary>
    /// <param name="instruction">The instruction.</param>
    /// <returns></returns>
    protected override byte GetClassByte(Ins instruction)
    {
      // Card management commands such as STATUS, ENVELOPE and TERMINAL PROFILE use class 80; every
      // other instruction uses 00.
      switch (instruction)
      {
        case Ins.Verify:
        case Ins.ChangePin:
        case Ins.DisablePin:
        case Ins.EnablePin:
        case Ins.UnblockPin:
        case Ins.DeactivateFile:
        case Ins.ActivateFile:
        case Ins.ManageChannel:
          return 0x00;
        case Ins.Authenticate:
        case Ins.GetChallenge:
        case Ins.GetResponse:
          return 0x00;
        case Ins.SetData:
        case Ins.Envelope:
        case Ins.Status:
          return 0x80;
        case Ins.SelectFile:
        case Ins.ReadBinary:
        case Ins.ReadRecord:
        case Ins.SearchRecord:
        case Ins.UpdateBinary:
        case Ins.UpdateRecord:
          return 0x00;
        case Ins.TerminalProfile:
        case Ins.Fetch:
        case Ins.TerminalResponse:
        case Ins.Increase:
        case Ins.RetrieveData:
          return 0x80;
        default:
          return 0x00;
      }
    }

    /// <summary>
    /// Reads the file and retrieves the data and file header
    /// </summary>
    /// <param name="progress">The progress.</param>
    /// <param name="fileId">The file id.</param>
    /// <param name="fileData">The file data.</param>
    /// <param name="fileHeader">The file header.</param>
    /// <param name="deviceHash">The device hash.</param>
    protected override void ReadFile(Progress progress, string fileId, ref byte[] fileData, ref byte[] fileHeader, DeviceHash deviceHash)
    {
      try
      {
        // Select the file
        ISelectFileResponse selectFileResponse = null;
            SelectFile(fileId, ref selectFileResponse);

        // Create the file header
        fileHeader = CreateFileHeader(fileId, selectFileResponse);

        // Read the file if any
        string statusMessage = progress.StatusMessage;
        // RecordLength is cast to a byte, so a record length over 255 would wrap.
        var recordLength = (byte)(selectFileResponse.RecordLength);
        int size = selectFileResponse.FileSize;
        // Transparent
        if ((selectFileResponse as UsimSelectFileResponse).UsimFileType == UsimFileType.WorkingEf)
        {
          switch ((selectFileResponse as UsimSelectFileResponse).UsimFileStructure)
          {
            case UsimFileStructure.Transparent:
                        ReadTransparantFile(fileId, ref fileData, size, recordLength);
              break;
            case UsimFileStructure.LinearFixed:
                        ReadLinearFixedFile(progress, fileId, ref fileData, statusMessage, size, recordLength);
              break;
            case UsimFileStructure.Cyclic:
                        ReadCyclicFile(progress, fileId, ref fileData, statusMessage, size, recordLength);
              break;
          }
        }

        // Header and data are written together with the device hash, so each file read adds one
        // evidence entry.
        WriteData(fileId, fileHeader, fileData, deviceHash);
      }
      catch (FrameworkException fex)
      {
        if (fex.Severity == ErrorSeverity.CommandCanceled)
        {
          throw;
        }
      }
    }

    /// <summary>
    /// Checks if the file exists on the UICC.
    /// </summary>
    /// <param name="id">The file id.</param>
    /// <returns></returns>
    protected override bool FileExists(byte[] id)
    {
      // FileExists sends SELECT with P2 = 0C, so the card sends no FCP and only the two status
      // bytes are read.
      var command = new byte[5 + id.Length];
      var response = new byte[2];
      byte i = 0;
      command[i++] = GetClassByte(Ins.SelectFile);// CLA. Class of the command
      command[i++] = (byte)Ins.SelectFile; // INS. Instruction code of the command
      command[i++] = 0x00;  // P1. Selection characteristics
      command[i++] = 0x0C;  // P2. Selection control parameters
      command[i++] = (byte)id.Length; // LC. Number of bytes of file ID

      // Add FileIDs
      foreach (byte fileIdByte in id)
      {
        command[i++] = fileIdByte;  // DATA. File ID or Path.
      }

      try
      {
        // Send APDU to SIM
        _communicationPlugin.Send(command);

        // Receive response data from SIM
        _communicationPlugin.Receive(ref response, 2);
      }
      catch (FrameworkException fex)
      {
        if ((fex.Severity == ErrorSeverity.CommandCanceled) || ((response[0] != 0x90) && (response[0] != 0x91)))
        {
          throw;
        }
      }

      // Only 90 and 91 count as "exists"; 61 or 9F would give false here.
      if (response[0] == 0x90 || response[0] == 0x91)
      {
        return true;
      }

      return false;

    }
    #endregion
  }
}
