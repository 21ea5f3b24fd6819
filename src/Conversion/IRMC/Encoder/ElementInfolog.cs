/*
 * Parses an info-log text into separate string fields as soon as it is constructed, and exposes
 * each field and the raw text through read-only properties. The constructor stores the original
 * text and then calls Decoded, which runs one regex per key and keeps the captured value. A key
 * that is missing leaves its field as an empty string, so the properties can be read without null
 * checks.
 */
using System;
using System.Text.RegularExpressions;
using TULP2G.Toolkit;

namespace TULP2G.Conversion.IRMC.Encoder
{
	public class ElementInfoLog
	{
		/// <summary>
		/// Kept exactly as passed in and returned by InfoLog; decoding never changes it.
		/// </summary>
		private string sInfoLog = "";
		private string totalRecords	= "";
		private string maximumRecords = "";
		private string lastUsedIndex = "";
		private string iel = "";
		private string hd = "";
		private string sai = "";
		private string sat = "";
		private string sau = "";
		private string did = "";
		private string xIrmcFields = "";
		private string icl = "";
		private string ocl = "";
		private string mcl = "";
		private string mmhl = "";

		public ElementInfoLog(string sInfoLog)
		{
			this.sInfoLog = sInfoLog;
			Decoded(sInfoLog);
		}

		protected void Decoded(string strInfoLog)
		{
			// Each key pattern takes the first occurrence only and allows an empty value. It also
			// requires a whitespace character after the value, so a key at the very end of the
			// text with nothing following it is not read.
			Regex rBuild = new Regex("Total-Records:(?<totalrec>[" + RegularExpr.name_reg +"]*)\\s");
			Match m = rBuild.Match(strInfoLog);
			totalRecords = m.Groups["totalrec"].Value;

			rBuild = new Regex("Maximum-Records:(?<maxrec>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			maximumRecords = m.Groups["maxrec"].Value;

			rBuild = new Regex("Last-Used-Index:(?<lastUsedIndex>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			lastUsedIndex = m.Groups["lastUsedIndex"].Value;
            
			rBuild = new Regex("IEL:(?<iel>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			iel = m.Groups["iel"].Value;

			rBuild = new Regex("HD:(?<hd>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			hd = m.Groups["hd"].Value;

			rBuild = new Regex("SAI:(?<sai>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			sai = m.Groups["sai"].Value;

			rBuild = new Regex("SAT:(?<sat>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			sat = m.Groups["sat"].Value;

			rBuild = new Regex("SAU:(?<sau>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			sau = m.Groups["sau"].Value;

			rBuild = new Regex("DID:(?<did>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			did = m.Groups["did"].Value;

			// Here \< and \> are literal angle brackets, so this matches the text between <Begin>
			// and <End>. The class includes \s, so the captured block may span several lines.
			rBuild = new Regex("\\<Begin\\>(?<xirmcfields>[\\s" + RegularExpr.name_reg +"]*)\\<End\\>");
			MatchCollection mc = rBuild.Matches(strInfoLog);
			// When several blocks occur, each one overwrites the previous value, leaving the text
			// of the last block.
			foreach(Match m2 in mc)
			{
				xIrmcFields = m2.Groups["xirmcfields"].Value;
			}

			rBuild = new Regex("ICL:(?<icl>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			icl = m.Groups["icl"].Value;

			rBuild = new Regex("OCL:(?<ocl>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			ocl = m.Groups["ocl"].Value;

			rBuild = new Regex("MCL:(?<mcl>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			mcl = m.Groups["mcl"].Value;

			rBuild = new Regex("MMHL:(?<mmhl>[" + RegularExpr.name_reg +"]*)\\s");
			m = rBuild.Match(strInfoLog);
			mmhl = m.Groups["mmhl"].Value;

		}

		public string InfoLog{ get{return sInfoLog;}}
		public string XIRMCFields{ get{return xIrmcFields;}}
		public string HD{ get{return hd;}}
		public string DID{ get{return did;}}
		public string ICL{ get{return icl;}}
		public string IEL{ get{return iel;}}
		public string LastUsedIndex{ get{return lastUsedIndex;}}
		public string MaximumRecords{ get{return maximumRecords;}}
		public string MCL{ get{return mcl;}}
		public string MMHL{ get{return mmhl;}}
		public string OCL{ get{return ocl;}}
		public string SAI{ get{return sai;}}
		public string SAT{ get{return sat;}}
		public string SAU{ get{return sau;}}
		public string TotalRecords{ get{return totalRecords;}}

	
	}
}
