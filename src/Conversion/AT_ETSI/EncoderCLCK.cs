using System;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;
using TULP2G.Interface;


namespace TULP2G.Conversion.AT_ETSI
{
	/// <summary>
	/// Summary description for EncoderCLCK.
	/// </summary>
	public class EncoderCLCK : TULP2G.Conversion.AT_ETSI.IEncoder
	{
		/// <summary>
		/// Holds one facility's lock state, split into eight service classes. Encode always fills
		/// arrayClassEl with exactly eight ClassElements, one per class value 1, 2, 4 ... 128, in
		/// ascending order.
		/// </summary>
		public class CLCKElement
		{
			//hierin zitten alle commando's a.d.h, v. CLCK command
			public class ClassElement
			{
				/// <summary>
				/// "none" is the sentinel for a class the phone did not report. Status maps it to
				/// "none" rather than to the localized error text.
				/// </summary>
				private String status = "none";
				private String classx = "none";	//elke + CLCK: bit [,x]... wordt hierin bewaard

				public ClassElement()
				{ }

				public ClassElement(int iClassx)
				{
					//de +CLCK-commando's zijn door x van elkaar te onderscheiden
					ClassX = iClassx.ToString();
				}



				/// <summary>
				/// The raw status "0" reads as "unlock" and "1" as "lock". Any other stored string,
				/// including an empty one, reads as the localized error text.
				/// </summary>
				public String Status
				{
					get
					{
						String statusStr;

						switch(status)
						{
							case "0":
								statusStr = "unlock";
								break;
							case "1":
								statusStr = "lock";
								break;
							case "none":
								statusStr = "none";
								break;
							default:
								statusStr = ConversionPlugin.GetFramework().
									GetLocalizedString("Conversion.AT_ETSI.Convert.ERROR", "Error");
								break;
						}//end switch

						return statusStr;
					}
					set
					{
						status = value;
					}
				}

				public string GetClassXStr()
				{	return classx; }

				/// <summary>
				/// Only single power-of-two values map to a name. A summed value such as "3" falls
				/// through to the error text, so Encode splits sums before storing them.
				/// </summary>
				public String ClassX
				{
					get
					{
						String classStr;
						/* ClassX can be a sum of integers representing these classes:
						 *   1     Voice
						 *   2     Data
						 *   4     Fax
						 *   8     Short message service
						 *   16    Data circuit sync
						 *   32    Data circuit async
						 *   64    Dedicated packet access
						 *   128   Dedicated PAD access */
						switch(classx)
						{
							case "1":
								classStr = "voice";
								break;
							case "2":
								classStr = "data";
								break;
							case "4":
								classStr = "fax";
								break;
							case "8":
								classStr = "SMS";
								break;
							case "16":
								classStr = "DCS";
								break;
							case "32":
								classStr = "DCA";
								break;
							case "64":
								classStr = "DPA";
								break;
							case "128":
								classStr = "PAD";
								break;
							case "none":
								classStr = "none";
								break;
							default:
								classStr = ConversionPlugin.GetFramework().
									GetLocalizedString("Conversion.AT_ETSI.Convert.ERROR", "Error");
								break;
						}//end switch

						return classStr;
					}
					set
					{
						classx = value;
					}
				}
			}//end class ClassElement


	
			/* facility: "CS", "PS", "PF", "SC",	Control Surface, Phone to SIM, First inserted SIM, SIM
			 *
			 * "AO", "OI", "OX",					BAOC, BOIC, BOIC exHC (home country)
			 * "AI", "IR",							BAIC, BIC-Roam
			 *
			 * "AB", "AG", "AC",					All Barring services, Outgoing services, Incoming services
			 *
			 * "FD",								SIM fixed dialing memory features
			 *
			 * "NT", "NM", "NS", "NA",				memory: "TA", "ME", "SIM", "ALL"
			 *
			 * "PN",								Network Personalisation 
			 * "PU",								Network subset personalisation 
			 * "PP",								Service provider personalisation 
			 * "PC",								Corporate Personalisation
			 */
			private string facility = "none";
			/// <summary>
			/// The setter stores the raw facility code, and the getter returns localized text.
			/// Reading Facility back never returns the stored code, and "none" reads as an empty
			/// string.
			/// </summary>
			public string Facility
			{
				get
				{
					switch(facility)
					{
						case "CS":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.CS",
								"Control surface (e.g. keyboard)");
						case "PS":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.PS",
								"Phone to SIM");
						case "PF":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.PF",
								"First inserted SIM");
						case "SC":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.SC",
								"SIM");
						case "AO":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.AO",
								"BAOC (Barr All Outgoing Calls)");
						case "OI":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.OI",
								"BOIC (Barr Outgoing International Calls)");
						case "OX":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.OX",
								"BOIC except home country");
						case "AI":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.AI",
								"BAIC (Barr All Incoming Calls)");
						case "IR":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.IR",
								"BIC when roaming outside home country");
						case "NT":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.NT",
								"BIC not in TA memory");
						case "NM":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.NM",
								"BIC not in ME memory");
						case "NS":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.NS",
								"BIC not in SIM memory");
						case "NA":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.NA",
								"BIC not in any memory");
						case "AB":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.AB",
								"All bearing services");
						case "AG":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.AG",
								"All outgoing baring services");
						case "AC":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.AC",
								"All incoming barring services");
						case "FD":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.FD",
								"SIM FDN (Fixed Dialing Numbers)");
						case "PN":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.PN",
								"Network personalisation");
						case "PU":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.PU",
								"Network subset personalisation");
						case "PP":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.PP",
								"Service provider personalisation");
						case "PC":
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.EncoderCLCK.Facility.PC",
								"Corporate personalisation");
						case "none":
							return "";
						default:
							return ConversionPlugin.GetFramework().
								GetLocalizedString("Conversion.AT_ETSI.Convert.ERROR", "Error");
					}//end switch
				}
				set
				{ facility = value; }
			}

			/// <summary>
			/// Indexed by bit position: element i holds class 2^i. Encode relies on this order both
			/// when splitting a class sum and when it takes the first three elements as voice, data
			/// and fax.
			/// </summary>
			public ArrayList arrayClassEl = new ArrayList();
			

		}//end class CLCKElement


		public EncoderCLCK()
		{ }



		#region IEncoder Members

		/// <summary>
		/// Returns one CLCKElement per query block that matched. The list is empty, not null, when
		/// nothing matches.
		/// </summary>
		public System.Collections.IList Encode(string strEncoded)
		{
			//return value
			IList listBackup = new ArrayList();

			//find all CLCK "commands", for each command encode the data and add the command to listBackup
			String strPattern = "(CLCK|clck)=\"?[\\w]+\"?,2:[\\s+\\w:\\ ,]*OK\\s*";
			Regex reg = new Regex(strPattern,RegexOptions.Multiline);
			MatchCollection mc = reg.Matches(strEncoded);

			foreach (Match m in mc)
			{
				//find all "CLCK=..." lines and encode the data
				strPattern = "\\s*(CLCK|clck)=\"?(?<facility>\\w+)";
				reg = new Regex(strPattern,RegexOptions.Multiline);
				Match mLine = reg.Match(m.Value);
				if(mLine.Success)
				{
					//maak een 'clckElement' en geef 'CLCK=' waarde aan 'clckElement'
					CLCKElement clckElement = new CLCKElement();
					// Stores the code as captured, with no case folding. A lower-case code such as
					// "sc" reads back as the error text.
					clckElement.Facility = mLine.Groups["facility"].Value;
					
					//maak 8 classXElements aan in 'clckElement', 1 classXElement per class X (1, 2, 4, enz)
					for(int i=0; i<8; i++)
						clckElement.arrayClassEl.Add(new CLCKElement.ClassElement(
							(int)Math.Pow(2,i)));

					//verdeel de '+CLCK'-lines in aparte commando's waarin bit en x worden bewaard
					strPattern = "\\s*\\+(CLCK|clck):\\ *((?<status>[0-9]*),(?<classx>[0-9]*)|(?<status>[0-9]*))";
					reg = new Regex(strPattern,RegexOptions.Multiline);
					MatchCollection mcLine = reg.Matches(m.Value);
					foreach (Match mLine2 in mcLine)
					{
						//het is niet zeker of classx word opgegeven of gebruikt wordt als + clck
						//classx wel: is aan één classXElement toekennen
						if(mLine2.Groups["classx"].Value != "")
						{
							// May throw on a class digit string too long for Int32, and nothing
							// here catches it.
							int remainderInt = int.Parse(mLine2.Groups["classx"].Value);

							// Greedy split, highest bit first. For example, 13 sets the status on
							// classes 8, 4 and 1 (13-8=5, 5-4=1, 1-1=0). Bits above 128 are left
							// in the remainder and ignored.
							for(int i=7; i>=0; i--)
							{
								CLCKElement.ClassElement classElement = (CLCKElement.ClassElement)clckElement.arrayClassEl[i];

								int classXInt = (int)Math.Pow(2,i);

								if(remainderInt / classXInt >= 1)
								{
									remainderInt -= classXInt;
									// A later +CLCK line for the same class overwrites an earlier
									// one.
									classElement.Status = mLine2.Groups["status"].Value;
								}	//end if
							}	//end for i
						}
						//geen classx: kies de ineenkomende 3 classX's en wijs aan de classX's toe
						else
						{
							// With no class given, the status goes to voice, data and fax, which
							// sit at indices 0 to 2. The ClassX check below only guards that
							// order.
							for(int i=0; i<3; i++)
							{
								CLCKElement.ClassElement classElement = (CLCKElement.ClassElement)clckElement.arrayClassEl[i];
								
								if(classElement.ClassX.Equals("voice") ||
									classElement.ClassX.Equals("data") ||
									classElement.ClassX.Equals("fax"))
								{
									classElement.Status = mLine2.Groups["status"].Value;
								}
							}
						}
					}// end foreach Match mLine2

					//voeg het gevonden commando, met decoded data, toe aan listBackup
					listBackup.Add(clckElement);
				}//end if mLine.Success
			}//end foreach Match m

			return listBackup;
		}// end Encode

		/// <summary>
		/// The listDecoded argument must hold only CLCKElement items, or the foreach cast throws.
		/// The incoming curElement is only used for its OwnerDocument. The new element is returned
		/// but not attached to the document.
		/// </summary>
		public XmlElement SetReportElement(XmlElement curElement, string name, string header, 
			string dataType, System.Collections.IList listDecoded, string meaning)
		{
			// maak een XML element met attributen Name, Heading, DataType en Decoded
			curElement = curElement.OwnerDocument.CreateElement("XML_REPORT_ITEM");
			XmlElement NameChild    = curElement.OwnerDocument.CreateElement("Name");
			NameChild.InnerText = name;

			XmlElement HeadingChild = curElement.OwnerDocument.CreateElement("Heading");
			HeadingChild.InnerText = header;
		
			XmlElement DataTypeChild = curElement.OwnerDocument.CreateElement("DataType");
			DataTypeChild.InnerText = dataType;

			// The dots are unescaped regex wildcards, so they match any character in the prefix
			// being stripped.
			Regex reg = new Regex("Protocol.AT_ETSI.ProtocolPlugin.AT_ETSI.");
			String commandoStr = reg.Replace(name, "");
			XmlElement CommandoChild = curElement.OwnerDocument.CreateElement("Commando");
			CommandoChild.InnerText = commandoStr;

			XmlElement MeaningChild = curElement.OwnerDocument.CreateElement("Meaning");
			MeaningChild.InnerText = meaning;

			XmlElement DecodedChild = curElement.OwnerDocument.CreateElement("Decoded");

			curElement.AppendChild(NameChild);
			curElement.AppendChild(HeadingChild);
			curElement.AppendChild(DataTypeChild);
			curElement.AppendChild(CommandoChild);
			curElement.AppendChild(MeaningChild);
			curElement.AppendChild(DecodedChild);
			
			//voeg alle uitgelezen data toe aan DecodedChild
			foreach(CLCKElement clckElement in listDecoded)
			{
				//het facility-element
				XmlElement CLCKChild = DecodedChild.OwnerDocument.CreateElement("CLCK");
				XmlElement FacilityChild = DecodedChild.OwnerDocument.CreateElement("Facility");
				FacilityChild.InnerText = clckElement.Facility;

				//voeg classElement tos facility-element
				foreach(CLCKElement.ClassElement classElement in clckElement.arrayClassEl)
				{
					XmlElement classChild = CLCKChild.OwnerDocument.CreateElement("ClassElement");
					XmlElement statusChild = classChild.OwnerDocument.CreateElement("Status");
					statusChild.InnerText = classElement.Status;
					XmlElement classXChild = classChild.OwnerDocument.CreateElement("ClassX");
					classXChild.InnerText = classElement.ClassX;

					classChild.AppendChild(statusChild);
					classChild.AppendChild(classXChild);
					CLCKChild.AppendChild(classChild);
				}//end foreach classElement

				// Facility is appended after the ClassElement children, so it comes last inside
				// each CLCK node.
				CLCKChild.AppendChild(FacilityChild);
				DecodedChild.AppendChild(CLCKChild);
			}//end foreach CLCKElement

			return curElement;
		}// end SetReportElement

		public void SetCodec(string strCodec)
		{ }
		#endregion
	}//end class EncoderCLCK

}//end namespace TULP2G.Conversion.AT_ETSI
