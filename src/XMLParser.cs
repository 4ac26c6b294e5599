/*
 * Extracts attributes from flat lists of self-closing XML elements using plain string searches.
 * ParseString strips the XML header and DOCTYPE, then marks spaces inside quoted values so
 * attributes can be split on spaces, and cuts the text down to the group's content. It then
 * repeatedly reads the first remaining item's attributes and drops the text up to that item's end.
 * Each result is a Hashtable from attribute name to decoded string value; null means the group was
 * not found.
 */
using System;
using System.Collections;
using System.Text;

public class XMLParser {
	/// <summary>
	/// Control character that replaces spaces inside quoted values so the space split keeps values
	/// whole; GetElementAttributes turns it back into spaces.
	/// </summary>
	const char spaceProtector = '\u001f';

	public Hashtable[] ParseString(string xmlstring, string groupname, string itemtag){
		ArrayList items = new ArrayList();
		
		xmlstring = RemoveXMLHeaderTag(xmlstring);
		xmlstring = RemoveXMLDoctypeTag(xmlstring);
		xmlstring = ProtectValueSpaces(xmlstring);

		xmlstring = RemoveGroupTag(xmlstring, groupname);
		if(xmlstring != null){
			// Each pass parses the first remaining item and then cuts the text past its "/>"; the
			// loop ends when no "<itemtag " is left.
			for (Hashtable attributes = GetElementAttributes(xmlstring, itemtag); attributes != null; attributes = GetElementAttributes(xmlstring, itemtag))
			{
				items.Add(attributes);
				xmlstring = RemoveItemTag(xmlstring, itemtag);
			}
			
			// A group with no matching items yields an empty array rather than null.
			return items.ToArray(typeof(Hashtable)) as Hashtable[];
		}
		return null;
	}

	public Hashtable GetAttributes(string xmlstring, string element){
		return GetElementAttributes(ProtectValueSpaces(xmlstring), element);
	}
	
	public static string CollapseMultiSpaces(string xmlstring){
		// Needs a non-empty string, since the first character is read up front. Outside quotes, a
		// space is kept only when the previous character was not a space, so "a   b" becomes "a
		// b".
		char last = xmlstring[0];
		bool skip = false;
		StringBuilder res = new StringBuilder();
		
		for( int i = 0; i < xmlstring.Length; i++ ){
			char cur = xmlstring[i];
			if(xmlstring[i] == '"'){
				skip = !skip;
			}
			if(skip || (cur != ' ' || last != ' ')){
				res.Append(cur);
			}
			last = cur;
		}
		return res.ToString();
	}

	Hashtable GetElementAttributes(string xmlstring, string aElementName) {
		// The name must be followed by a space, so attribute-less tags are not matched; end is the
		// first "/>" after the start.
		int start = xmlstring.IndexOf( "<" + aElementName + " " );
		int end = xmlstring.IndexOf( "/>", Math.Max(start, 0) );
		
		if( start > -1 && end > start) {
			
			Hashtable attributes = new Hashtable();
			
			// get attributes
			int offset = start + 2 + aElementName.Length;
			int length = end - offset;
			// Skips "<", the name and the space: for <player name="a"/>, start 0 and name length 6
			// give offset 8 and the text name="a".
			string attr = xmlstring.Substring( offset, length );
		
			attr = attr.Trim();
			string[] pairs = attr.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < pairs.Length; ++i) {
				string aKeyValuePair = pairs[i];
				
				// restore the spaces protected inside quoted values
				aKeyValuePair = aKeyValuePair.Replace(spaceProtector, ' ');
				
				if(aKeyValuePair != "/"){
					// get key/value from pair
					string[] simplePair = aKeyValuePair.Split(new char[] {'='}, 2);
					// Splitting on the first '=' only lets values contain '='.
					string key = simplePair[0];
					string val  = simplePair[1];
					// Strips the surrounding quotes and decodes the five entities, with &amp; last
					// so that &amp;lt; becomes &lt; rather than <.
					attributes[key] = val.Substring(1, val.Length-2).Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
				}
			}
			return attributes; 
		}
		return null;
	}

	public static string GetGroupAttribute(string xmlstring, string groupname, string attribute){
		// Finds the attribute after the first "<groupname" and returns the text between its
		// quotes, or an empty string if it is absent.
		int s = xmlstring.IndexOf("<" + groupname);
		
		if(s > -1) {
			s = xmlstring.IndexOf(attribute+"=\"", s);
			
			if(s > -1){
				// Moves past the attribute name, the '=' and the opening quote.
				s += attribute.Length+2;
				int e = xmlstring.IndexOf("\"", s);
				
				if( e > s) {
					return xmlstring.Substring(s, e-s);
				}
			}
		}
        return string.Empty;
	}

	static string ProtectValueSpaces(string xmlstring){
		char[] carr = xmlstring.ToCharArray();
		xmlstring = null;
		bool vstart = false;
		
		for(int i = 0; i < carr.Length; ++i){
			
			if(carr[i] == '\"'){
				// Toggles at every double quote, so each space between an opening and closing
				// quote is marked, anywhere in the text.
				vstart = !vstart;
			}
			if(vstart && carr[i] == ' '){
				carr[i] = spaceProtector;
			}
		}
		xmlstring = new string(carr);
		
		return xmlstring;
	}	

	string RemoveItemTag(string xmlstring, string tagstring){
		// Returns the text after the first item's "/>", or the input unchanged when no item is
		// found.
		int s = xmlstring.IndexOf( "<" + tagstring + " " );
		int e = xmlstring.IndexOf( "/>", Math.Max(s, 0) );

		if( s > -1 && e > s) {
			int offset = e+2;
			xmlstring = xmlstring.Substring(offset);
		}
		return xmlstring;
	}
	
	string RemoveGroupTag(string xmlstring, string groupstr){
		// Returns only the content between the group's opening and closing tags. It returns null
		// when the opening tag is absent, and the text unchanged when the closing tag is missing.
		int s = xmlstring.IndexOf("<" + groupstr );
		
		if(s > -1) {
			int gt = xmlstring.IndexOf(">", s);
			int ge = xmlstring.IndexOf("</"+groupstr+">");
			
			if( gt > -1 && ge > gt) {
				int offset = gt+1;
				int length = ge-offset;
				xmlstring = xmlstring.Substring(offset, length);
			}
			return xmlstring;
		}
		return null;
	}
	
	string RemoveXMLHeaderTag(string xmlstring){
		// The header and everything before it are dropped.
		int s = xmlstring.IndexOf( "<?xml" );
		int e = xmlstring.IndexOf( "?>" );
		
		if( s > -1 && e > s) {
			int offset = e+2;
			xmlstring = xmlstring.Substring(offset);
		}
		return xmlstring;
	}

	string RemoveXMLDoctypeTag(string xmlstring){
		int s = xmlstring.IndexOf( "<!DOCTYPE" );
		int e = xmlstring.IndexOf( ">", Math.Max(s, 0) );
		
		// Text before and after the DOCTYPE is kept, with only the DOCTYPE itself removed.
		if( s > -1 && e > s) {
			int offset = e+1;
			xmlstring = xmlstring.Substring(0, s) + xmlstring.Substring(offset);
		}
		return xmlstring;
	}
}
