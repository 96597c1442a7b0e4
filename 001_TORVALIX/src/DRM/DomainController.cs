/*
 * Keeps a list of DomainData records in domainlist.xml and serves, adds and removes entries. The
 * file is resolved against the process's current directory. Every public method first reloads the
 * whole file into the shared static list, and AddDomain and RemoveDomain then change that list and
 * rewrite the entire file. The list is only a copy of the file as of the last call. Nothing here
 * locks, so concurrent calls can overwrite each other's changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TORVALIX.DRM
{
	public class DomainController
	{
		/// <summary>
		/// Replaced with a fresh list on every load, so it only holds what the file contained at
		/// the last public call.
		/// </summary>
		private static List<DomainData> currentDomains;

		/// <summary>
		/// Appends without checking for an equal entry, so duplicates are kept; entries keep file
		/// order, which is the order the index-based GetDomain overloads see.
		/// </summary>
		public static void AddDomain(DomainData domain)
		{
			if (domain == null)
			{
				throw new ArgumentNullException("Domain data missing.");
			}
			// Reloading first keeps entries written to the file since the previous call, which the
			// full rewrite below would otherwise drop.
			LoadDomainDataFromFile();
			currentDomains.Add(domain);
			PersistDomainDataToFile();
		}

		/// <summary>
		/// Indexes the whole list in file order. A negative index throws, and an index past the end
		/// returns null; for example, with three entries, index 3 gives null.
		/// </summary>
		public static DomainData GetDomain(int index)
		{
			if (index < 0)
			{
				throw new ArgumentException("Illegal domain index specified.");
			}
			LoadDomainDataFromFile();
			if (index > currentDomains.Count-1)
			{
				return null;
			}
			return currentDomains[index];
		}
		/// <summary>
		/// The index counts only entries whose userName matches, using case-sensitive ordinal
		/// string equality. For example, with users [A, B, A], ("A", 1) skips the first A and
		/// returns the third entry. The early count check compares against the size of the whole
		/// list, so it only rejects indexes no user could reach.
		/// </summary>
		public static DomainData GetDomain(string userName, int index)
		{
			if (index < 0)
			{
				throw new ArgumentException("Illegal domain index specified.");
			}
			LoadDomainDataFromFile();
			if (index > currentDomains.Count - 1)
			{
				return null;
			}
			int count = 0;
			foreach (DomainData d in currentDomains)
			{
				if (d.userName == userName)
				{
					if (count == index)
					{
						return d;
					}
					count = count + 1;
				}
			}
			return null; 
		}

		/// <summary>
		/// Matches on userName, serviceid and accountid only; category and FriendlyName are
		/// ignored. Only the first match is removed, and the file is rewritten even when nothing
		/// matched.
		/// </summary>
		public static void RemoveDomain(DomainData domain)
		{
			if (domain == null)
			{
				throw new ArgumentNullException("Domain data missing.");
			}
			LoadDomainDataFromFile();
			foreach (DomainData d in currentDomains)
			{
				if (
					(d.userName == domain.userName) &&
					(d.serviceid == domain.serviceid) &&
					(d.accountid == domain.accountid))
				{
					currentDomains.Remove(d);
					// Leaving the loop right after Remove is required, because continuing a
					// foreach over a list that has just changed throws InvalidOperationException.
					break;
				}
			}
			PersistDomainDataToFile();
		}

		private static void LoadDomainDataFromFile()
		{
			// A missing file leaves the list empty. An unreadable or malformed file throws, so a
			// caller never rewrites the file from a partial list.
			currentDomains = new List<DomainData>();
			XmlDocument doc = new XmlDocument();
			// With no resolver, DTDs and external entities that the file refers to are not fetched
			// while loading.
			doc.XmlResolver = null;
			try
			{
				doc.Load("domainlist.xml");
				// GetElementsByTagName finds "domain" elements at any depth, not only as children
				// of the root.
				XmlNodeList nodeList = doc.GetElementsByTagName("domain");
				foreach (XmlNode n in nodeList)
				{
					DomainData domain = new DomainData();
					// All five child elements must exist. An empty one, as PersistDomainDataToFile
					// writes an empty or null string, reads as an empty string.
					domain.userName = n["username"].InnerText;
                    domain.category = n["category"].InnerText;
					domain.accountid = new Guid(n["accountid"].InnerText);
					domain.serviceid = new Guid(n["serviceid"].InnerText);
					domain.FriendlyName = n["friendlyname"].InnerText;
					currentDomains.Add(domain);
				}
			}
			catch (FileNotFoundException)
			{
				// Do nothing, there is no domain list
			}
		}

        /// <summary>
        /// Overwrites domainlist.xml with a domainlist root holding one domain element per list
        /// entry, in list order. The Guids are written in their default hyphenated form, which the
        /// Guid constructor in LoadDomainDataFromFile parses back. Close is what flushes the writer
        /// and completes the file.
        /// </summary>
        private static void PersistDomainDataToFile()
        {
            XmlDocument doc = new XmlDocument();
 			XmlElement domainlist = doc.CreateElement("domainlist");
            XmlWriter writer = XmlWriter.Create("domainlist.xml");
            writer.WriteStartElement("domainlist");
            foreach (DomainData d in currentDomains)
            {
                writer.WriteStartElement("domain");
                writer.WriteElementString("username", d.userName);
                writer.WriteElementString("category", d.category);
                writer.WriteElementString("accountid", d.accountid.ToString());
                writer.WriteElementString("serviceid", d.serviceid.ToString());
                writer.WriteElementString("friendlyname", d.FriendlyName);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.Close();
        }

		public class DomainData
		{
			public string userName;
			public Guid accountid;
			public Guid serviceid;
            public string category;
			public string FriendlyName;

			/// <summary>
			/// Display text built from FriendlyName and category; a null field becomes an empty
			/// string in the concatenation.
			/// </summary>
			public override string ToString()
			{
				return FriendlyName + " in category " + category;
			}
		}
	}
}
