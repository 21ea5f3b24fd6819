/*
 * Parses raw vNote and vCalendar text into string fields and writes those values as child elements
 * of an XML node. Each constructor stores the raw text and runs Decoded at once, so every field is
 * set before construction finishes. Decoded fills each field from the first regex match of "NAME:"
 * followed by a run of allowed characters and then a whitespace character; a property with no
 * match stays an empty string. ExportToXml reads the public properties, not the fields, so the
 * date values pass through DateConvert.GetFullDate on every read. Charset-qualified vCalendar
 * values go through ConvertBits.DecodedData.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace TULP2G.Toolkit
{
	public class ElementVNote
	{
		/// <summary>
		/// The unparsed input is kept unchanged and exposed only through VNote; ExportToXml does
		/// not write it.
		/// </summary>
		private string sVNote = "";
		private string body = "";
		private string version = "";
		private string dtCreated = "";
		private string lastModified = "";
		private string classType = "";
		private string x_irmc_luid = "";
		private string summary = "";
		private string categories = "";

		/// <summary>
		/// All parsing happens here. A null argument reaches Regex.Match, which throws
		/// ArgumentNullException.
		/// </summary>
		public ElementVNote(string sVNote)
		{
			this.sVNote = sVNote;
			Decoded(sVNote);
		}

		/// <summary>
		/// decElement must belong to a document, since OwnerDocument creates every element. Each
		/// call appends one more VNOTE child with eight children in a fixed order, from DCREATED to
		/// Summary. Element names keep their mixed casing, so readers must match them exactly.
		/// </summary>
		public void ExportToXml(XmlElement decElement)
		{
			//<VNOTE>
			XmlElement xVNote = decElement.OwnerDocument.CreateElement("VNOTE");
			decElement.AppendChild(xVNote);

			//	<DCREATED>20002206T191617Z</DCREATED>
			XmlElement xDCreated = xVNote.OwnerDocument.CreateElement("DCREATED");
			// DCreated and LastModified are converted by DateConvert.GetFullDate on each read, so
			// the exported text can differ from the raw field.
			xDCreated.InnerText = DCreated;
			xVNote.AppendChild(xDCreated);

			//	<LAST-MODIFIED>20002206T191617Z</LAST-MODIFIED>
			XmlElement xLastModified = xVNote.OwnerDocument.CreateElement("LAST-MODIFIED");
			xLastModified.InnerText = LastModified;
			xVNote.AppendChild(xLastModified);

			//	<BODY>يشبيس</BODY>
			XmlElement xBody = xVNote.OwnerDocument.CreateElement("BODY");
			xBody.InnerText = Body;
			xVNote.AppendChild(xBody);

			//	<CLASS>PUBLIC</CLASS>
			XmlElement xClass = xVNote.OwnerDocument.CreateElement("CLASS");
			xClass.InnerText = Class;
			xVNote.AppendChild(xClass);

			//	<Version>1.1</Version>
			XmlElement xVersion = xVNote.OwnerDocument.CreateElement("Version");
			xVersion.InnerText = Version;
			xVNote.AppendChild(xVersion);

			//	<X_IRMC_LUID>881</X_IRMC_LUID>
			XmlElement xX_IRMC_LUID = xVNote.OwnerDocument.CreateElement("X_IRMC_LUID");
			xX_IRMC_LUID.InnerText = X_IRMC_LUID;
			xVNote.AppendChild(xX_IRMC_LUID);

			//	<Categories>Business</Categories>
			XmlElement xCategories = xVNote.OwnerDocument.CreateElement("Categories");
			xCategories.InnerText = Categories;
			xVNote.AppendChild(xCategories);

			//	<Summary>يشبيس</Summary>
			XmlElement xSummary = xVNote.OwnerDocument.CreateElement("Summary");
			xSummary.InnerText = Summary;
			xVNote.AppendChild(xSummary);
		}

		/// <summary>
		/// The patterns are not anchored and use a greedy run followed by \s. The value must
		/// therefore end at a whitespace character, and every character before it must belong to
		/// the class. For example, "VERSION:1.1\r\n" yields "1.1". "VERSION:1.1a\r\n" has no match
		/// at that spot, so version stays "" unless a later VERSION: line matches.
		/// </summary>
		private void Decoded(string strVNote)
		{
			Regex versionRegex = new Regex("VERSION:(?<version>[0-9\\.]*)\\s");
			Match versionMatch = versionRegex.Match(strVNote);
			version = versionMatch.Groups["version"].Value;

			// Only digits and dots are accepted, so a LUID such as "881" is captured but "88-1" is
			// not.
			Regex x_irmc_luidRegex = new Regex("X-IRMC-LUID:(?<xirmcluid>[0-9\\.]*)\\s");
			Match x_irmc_luidMatch = x_irmc_luidRegex.Match(strVNote);
			x_irmc_luid = x_irmc_luidMatch.Groups["xirmcluid"].Value;

			// Inside a character class, \w already covers \d and matches Unicode letters, digits
			// and underscore. So "20002206T191617Z" is captured, but a value containing '-' or ':'
			// does not match.
			Regex dtcreatedRegex = new Regex("DCREATED:(?<dcreated>[\\w\\d\\.]*)\\s");
			Match dtcreatedMatch = dtcreatedRegex.Match(strVNote);
			dtCreated = dtcreatedMatch.Groups["dcreated"].Value;

			// RegularExpr.name_reg is placed inside the brackets, so its text is read as a set of
			// allowed characters, not as a sub-pattern.
			Regex lastModifiedRegex = new Regex("LAST-MODIFIED:(?<lm>[" + RegularExpr.name_reg + "]*)\\s");
			Match lastModifiedMatch = lastModifiedRegex.Match(strVNote);
			lastModified = lastModifiedMatch.Groups["lm"].Value;

			Regex summaryRegex = new Regex("SUMMARY:(?<summary>[" + RegularExpr.name_reg + "]*)\\s");
			Match summaryMatch = summaryRegex.Match(strVNote);
			summary = summaryMatch.Groups["summary"].Value;

			Regex bodyRegex = new Regex("BODY:(?<body>[" + RegularExpr.name_reg + "]*)\\s");
			Match bodyMatch = bodyRegex.Match(strVNote);
			body = bodyMatch.Groups["body"].Value;

			// The class allows ';', ':', '+', '#' and '*'. A list such as "Business;Personal" is
			// therefore kept as one string and not split.
			Regex categoriesRegex = new Regex("CATEGORIES:(?<cat>[\\w\\d;:\\+#\\*]*)\\s");
			Match categoriesMatch = categoriesRegex.Match(strVNote);
			categories = categoriesMatch.Groups["cat"].Value;

			Regex classRegex = new Regex("CLASS:(?<class>[\\w\\d;:\\+#\\*]*)\\s");
			Match classMatch = classRegex.Match(strVNote);
			classType = classMatch.Groups["class"].Value;
		}

		#region Property

		public string VNote
		{
			get
			{
				return sVNote;
			}
		}
		
		public string Version
		{
			get
			{
				return version;
			}
		}

		public string X_IRMC_LUID
		{
			get
			{
				return x_irmc_luid;
			}
		}

		public string DCreated
		{
			get
			{
				return DateConvert.GetFullDate(dtCreated);
			}
		}

		public string LastModified
		{
			get
			{
				return DateConvert.GetFullDate(lastModified);
			}
		}

		public string Body
		{
			get
			{
				return body;
			}
		}

		public string Class
		{
			get
			{
				return classType;
			}
		}

		public string Categories
		{
			get
			{
				return categories;
			}
		}

		public string Summary
		{
			get
			{
				return summary;
			}
		}
		#endregion
	}

	/// <summary>
	/// Holds one vCalendar entry. The field values come from Decoded, except that the
	/// three-argument constructor can preset version and caltype.
	/// </summary>
	public class ElementVCalendar
	{
		private string sVCal = "";
		private string version = "";
		private string startDate = "";
		private string endDate = "";
		private string description = "";
		private string status = "";
		private string due = "";
		private string dalarm = "";
		private string aalarm = "";
		private string caltype = "";
		private string x_irmc_luid = "";
		private string summary = "";
		private string category = "";
		private string location = "";
		private string rule = "";
		private string priority = "";

		public ElementVCalendar(string strVCalendar)
		{
			sVCal = strVCalendar;
			Decoded(sVCal);
		}

		/// <summary>
		/// version must be assigned before Decoded runs, because Decoded searches for VERSION only
		/// while version is "". The preset type survives only when the text has no BEGIN: line that
		/// the pattern matches; otherwise the loop in Decoded overwrites it.
		/// </summary>
		public ElementVCalendar(string strVCalendar, string type, string version)
		{
			this.version = version;
			caltype = type;
			sVCal = strVCalendar;
			Decoded(sVCal);
		}
		
		/// <summary>
		/// Same contract as the vNote export. Each call appends one VCAL element with fifteen
		/// children in this order, and the date values are taken from the converting properties.
		/// </summary>
		public void ExportToXml(XmlElement decElement)
		{
			//<VCAL>
			XmlElement xVCal = decElement.OwnerDocument.CreateElement("VCAL");
			decElement.AppendChild(xVCal);

			//	<CalType>VEVENT</CalType>
			XmlElement xCalType = xVCal.OwnerDocument.CreateElement("CalType");
			xCalType.InnerText = CalType;
			xVCal.AppendChild(xCalType);

			//	<DAlarm>990412T130000Z</DAlarm>
			XmlElement xDAlarm = xVCal.OwnerDocument.CreateElement("DAlarm");
			xDAlarm.InnerText = DAlarm;
			xVCal.AppendChild(xDAlarm);

			//	<Description></Description>
			XmlElement xDescription = xVCal.OwnerDocument.CreateElement("Description");
			xDescription.InnerText = Description;
			xVCal.AppendChild(xDescription);

			//	<Due>990412T000000Z</Due>
			XmlElement xDue = xVCal.OwnerDocument.CreateElement("Due");
			xDue.InnerText = Due;
			xVCal.AppendChild(xDue);

			//	<EndDate>990412T000000Z</EndDate>
			XmlElement xEndDate = xVCal.OwnerDocument.CreateElement("EndDate");
			xEndDate.InnerText = EndDate;
			xVCal.AppendChild(xEndDate);

			//	<StartDate>990412T000000Z</StartDate>
			XmlElement xStartDate = xVCal.OwnerDocument.CreateElement("StartDate");
			xStartDate.InnerText = StartDate;
			xVCal.AppendChild(xStartDate);

			//	<Status>COMPLETED</Status>
			XmlElement xStatus = xVCal.OwnerDocument.CreateElement("Status");
			xStatus.InnerText = Status;
			xVCal.AppendChild(xStatus);

			//	<Version>1.0</Version>
			XmlElement xVersion = xVCal.OwnerDocument.CreateElement("Version");
			xVersion.InnerText = Version;
			xVCal.AppendChild(xVersion);

			//	<Summary>يشبيس</Summary>
			XmlElement xSummary = xVCal.OwnerDocument.CreateElement("Summary");
			xSummary.InnerText = Summary;
			xVCal.AppendChild(xSummary);

			//	<X_IRMC_LUID>14</X_IRMC_LUID>
			XmlElement xX_IRMC_LUID = xVCal.OwnerDocument.CreateElement("X_IRMC_LUID");
			xX_IRMC_LUID.InnerText = X_IRMC_LUID;
			xVCal.AppendChild(xX_IRMC_LUID);

			//	<Rule>FREQ=MONTHLY;BYMONTHDAY=12;INTERVAL=1</Rule>
			XmlElement xRule = xVCal.OwnerDocument.CreateElement("Rule");
			xRule.InnerText = Rule;
			xVCal.AppendChild(xRule);

			//	<Category>الوان</Category>
			XmlElement xCategory = xVCal.OwnerDocument.CreateElement("Category");
			xCategory.InnerText = Category;
			xVCal.AppendChild(xCategory);

			//	<AAlarm>800412T130000Z</AAlarm>
			XmlElement xAAlarm = xVCal.OwnerDocument.CreateElement("AAlarm");
			xAAlarm.InnerText = AAlarm;
			xVCal.AppendChild(xAAlarm);

			//	<Priority>3</Priority>
			XmlElement xPriority = xVCal.OwnerDocument.CreateElement("Priority");
			xPriority.InnerText = Priority;
			xVCal.AppendChild(xPriority);

			//	<Location>يشبيس</Location>
			XmlElement xLocation = xVCal.OwnerDocument.CreateElement("Location");
			xLocation.InnerText = Location;
			xVCal.AppendChild(xLocation);
		}

		private void Decoded(string strVCalendar)
		{
			//BEGIN:_VEVENT	
			Regex vcalRegex = new Regex("BEGIN:(?<caltype>[" + RegularExpr.name_reg + "]*)\\s");
			// Every BEGIN: value is scanned, and the first one that is not VCALENDAR is kept. For
			// "BEGIN:VCALENDAR … BEGIN:VEVENT", the loop sees VCALENDAR, continues, and then stops
			// at VEVENT. If every match is VCALENDAR, caltype ends as "VCALENDAR". If there is no
			// match, caltype keeps its constructor value.
			MatchCollection vcalMatch = vcalRegex.Matches(strVCalendar);
			foreach (Match vcalchild in vcalMatch)
			{
				caltype = vcalchild.Groups["caltype"].Value;
				if (caltype != "VCALENDAR")
					break;
			}

			Regex categoryRegex = new Regex("CATEGORIES:(?<category>[" + RegularExpr.name_reg + "]*)\\s");
			Match categoryMatch = categoryRegex.Match(strVCalendar);
			category = categoryMatch.Groups["category"].Value;

			//VERSION:_1_._0_
			if(version.Equals(""))
			{
				Regex versionRegex = new Regex("VERSION:(?<version>[" + RegularExpr.name_reg + "]*)\\s");
				Match versionMatch = versionRegex.Match(strVCalendar);
				version = versionMatch.Groups["version"].Value;
			}


			//DALARM:_19990412T130000Z_
			Regex dtalarmRegex = new Regex("DALARM:(?<dtalarm>[" + RegularExpr.name_reg + "]*)\\s");
			Match dtalarmMatch = dtalarmRegex.Match(strVCalendar);
			dalarm = dtalarmMatch.Groups["dtalarm"].Value;

			//AALARM:_19800412T130000Z_
			Regex aalarmRegex = new Regex("AALARM:(?<aalarm>[" + RegularExpr.name_reg + "]*)\\s");
			Match aalarmMatch = aalarmRegex.Match(strVCalendar);
			aalarm = aalarmMatch.Groups["aalarm"].Value;

			//RRULE:_FREQ_=_MONTHLY_;_B____YMONTHDAY_=_12_;_INTERVAL_=_1_
			Regex ruleRegex = new Regex("RRULE:(?<rule>[" + RegularExpr.name_reg + "]*)\\s");
			Match ruleMatch = ruleRegex.Match(strVCalendar);
			rule = ruleMatch.Groups["rule"].Value;
			
			//DTSTART:_19990412T000000Z_
			Regex dtstartRegex = new Regex("DTSTART:(?<dtstart>[" + RegularExpr.name_reg + "]*)\\s");
			Match dtstartMatch = dtstartRegex.Match(strVCalendar);
			startDate = dtstartMatch.Groups["dtstart"].Value;

			//DTEND:_19990412T000000Z_
			Regex dtendRegex = new Regex("DTEND:(?<dtend>[" + RegularExpr.name_reg + "]*)\\s");
			Match dtendMatch = dtendRegex.Match(strVCalendar);
			endDate = dtendMatch.Groups["dtend"].Value;

			//DUE:_19990412T000000Z_
			Regex dueRegex = new Regex("DUE:(?<due>[" + RegularExpr.name_reg + "]*)\\s");
			Match dueMatch = dueRegex.Match(strVCalendar);
			due = dueMatch.Groups["due"].Value;

			//STATUS:_COMPLETED_
			Regex statusRegex = new Regex("STATUS:(?<status>[" + RegularExpr.name_reg + "]*)\\s");
			Match statusMatch = statusRegex.Match(strVCalendar);
			status = statusMatch.Groups["status"].Value;

			//SUMMARY:_يشبيس_
			Regex summaryRegex = new Regex("SUMMARY:(?<sum>[" + RegularExpr.nameLatin1_reg + "]*)\\s");
			Match summaryMatch = summaryRegex.Match(strVCalendar);
			summary = summaryMatch.Groups["sum"].Value;

			//X_IRMC_LUID:_14_
			Regex x_irmc_luidRegex = new Regex("X-IRMC-LUID:(?<luid>[" + RegularExpr.nameLatin1_reg + "]*)\\s");
			Match x_irmc_luidMatch = x_irmc_luidRegex.Match(strVCalendar);
			x_irmc_luid = x_irmc_luidMatch.Groups["luid"].Value;

			//PRIORITY:_3_
			Regex priorityRegex = new Regex("PRIORITY:(?<priority>[" + RegularExpr.nameLatin1_reg + "]*)\\s");
			Match priorityMatch = priorityRegex.Match(strVCalendar);
			priority = priorityMatch.Groups["priority"].Value;

			//DESCRIPTION:_counter_احصا
			Regex descriptionRegex= new Regex("DESCRIPTION:(?<description>[" + RegularExpr.nameLatin1_reg + "]*)\\s");
			Match descriptionMatch = descriptionRegex.Match(strVCalendar);
			description = descriptionMatch.Groups["description"].Value;

			// The plain pattern needs ':' right after DESCRIPTION. A parameterized line such as
			// "DESCRIPTION;CHARSET=…;ENCODING=…:value" never matches it and reaches this fallback.
			// The fallback needs CHARSET before ENCODING; other parameter orders do not match.
			if(description.Equals(""))
			{
				//DESCRIPTION;CHARSET=_1256;ENCODING=_QUOTED-PRINTABLE_:
				Regex descriptionCharsetRegex= new Regex("DESCRIPTION;CHARSET=(?<charset>[" + RegularExpr.nameLatin1_reg + "]*);ENCODING=(?<encoding>[" + RegularExpr.nameLatin1_reg + "]*):(?<description>[" + RegularExpr.nameLatin1_reg + "]*)\\s");
				Match descriptionCharsetMatch = descriptionCharsetRegex.Match(strVCalendar);
				// If the fallback also fails, all three groups are "", and description becomes
				// whatever DecodedData returns for three empty strings.
				description = ConvertBits.DecodedData(descriptionCharsetMatch.Groups["charset"].Value, descriptionCharsetMatch.Groups["encoding"].Value, descriptionCharsetMatch.Groups["description"].Value); 
			}

			//LOCATION:_يشبيس
			Regex locationRegex= new Regex("LOCATION:(?<loc>[" + RegularExpr.nameLatin1_reg + "]*)\\s");
			Match locationMatch = locationRegex.Match(strVCalendar);
			location = locationMatch.Groups["loc"].Value;

			// Same two-step lookup as description: the plain LOCATION: form first, then the
			// CHARSET and ENCODING form, decoded by ConvertBits.DecodedData.
			if(location.Equals(""))
			{
				//LOCATION;CHARSET=_1256;ENCODING=_QUOTED-PRINTABLE_:
				Regex locationCharsetRegex= new Regex("LOCATION;CHARSET=(?<charset>[" + RegularExpr.nameLatin1_reg + "]*);ENCODING=(?<encoding>[" + RegularExpr.nameLatin1_reg + "]*):(?<loc>[" + RegularExpr.nameLatin1_reg + "]*)\\s");
				Match locationCharsetMatch = locationCharsetRegex.Match(strVCalendar);
				location = ConvertBits.DecodedData(locationCharsetMatch.Groups["charset"].Value, locationCharsetMatch.Groups["encoding"].Value, locationCharsetMatch.Groups["loc"].Value); 
			}
		}

		#region Property

		/// <summary>
		/// Returns the BEGIN: value chosen in Decoded or the type given to the constructor, such as
		/// "VEVENT".
		/// </summary>
		public string CalType
		{
			get
			{
				return caltype;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
		}

		public string Priority
		{
			get
			{
				return priority;
			}
		}

		public string DAlarm
		{
			get
			{
				// DAlarm, AAlarm, Due, StartDate and EndDate return DateConvert.GetFullDate of the
				// raw field on each read; the other properties return their field unchanged.
				return DateConvert.GetFullDate(dalarm);
			}
		}

		public string AAlarm
		{
			get
			{
				return DateConvert.GetFullDate(aalarm);
			}
		}

		/// <summary>
		/// This is either the constructor argument or the first VERSION: value in the text, and ""
		/// when neither exists.
		/// </summary>
		public string Version
		{
			get
			{
				return version;
			}
		}

		public string Due
		{
			get
			{
				return DateConvert.GetFullDate(due);
			}
		}

		public string StartDate
		{
			get
			{
				return DateConvert.GetFullDate(startDate);
			}
		}

		public string EndDate
		{
			get
			{
				return DateConvert.GetFullDate(endDate);
			}
		}

		public string Status
		{
			get
			{
				return status;
			}
		}

		public string X_IRMC_LUID
		{
			get
			{
				return x_irmc_luid;
			}
		}

		public string Summary
		{
			get
			{
				return summary;
			}
		}

		/// <summary>
		/// This may be decoded text from the CHARSET and ENCODING form, not the raw characters from
		/// the input.
		/// </summary>
		public string Location
		{
			get
			{
				return location;
			}
		}

		public string Category
		{
			get
			{
				return category;
			}
		}

		public string Rule
		{
			get
			{
				return rule;
			}
		}
		#endregion
	}
}
