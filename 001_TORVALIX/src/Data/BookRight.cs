/*
 * Tracks usage counters and timestamps for one book in two parallel sets, one for reading and one
 * for printing, and persists them as attributes of a single BookRight element through custom
 * IXmlSerializable code. Apart from the two total percentages, every value is written through
 * UserSettings.encryptPassword and read back through UserSettings.decryptPassword. On reading, the
 * per-day fields roll over: a stored day start older than 24 hours is replaced by the current
 * time, and that replacement is what zeroes the daily counters.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using TORVALIX.Configuration;


namespace TORVALIX.Data
{
    [SerializableAttribute]
    public class BookRight : IXmlSerializable
    {
        public int TotalPercentage
        {
            get;
            set;
        }

        public decimal PercentageUsed
        {
            get;
            set;
        }
        
        public DateTime LastUsed
        {
            get;
            set;
        }

        public DateTime FirstUsed
        {
            get;
            set;
        }


        /// <summary>
        /// Marks the start of the current daily usage window; ReadXml moves it to the current time
        /// once the stored value is more than 1440 minutes old.
        /// </summary>
        public DateTime FirstUsedInDay
        {
            get;
            set;
        }


        /// <summary>
        /// Daily counter tied to FirstUsedInDay; ReadXml zeroes it whenever it has just restarted
        /// that window.
        /// </summary>
        public decimal PercentageUsedInDay
        {
            get;
            set;
        }

        public int WordsUsedInDay
        {
            get;
            set;
        }

        //Print 
        public int TotalPercentagePrint
        {
            get;
            set;
        }

        public decimal PercentageUsedPrint
        {
            get;
            set;
        }

        public DateTime LastUsedPrint
        {
            get;
            set;
        }

        public DateTime FirstUsedPrint
        {
            get;
            set;
        }


        public DateTime FirstUsedInDayPrint
        {
            get;
            set;
        }


        public decimal PercentageUsedInDayPrint
        {
            get;
            set;
        }

        public int PagesUsedInDayPrint
        {
            get;
            set;
        }


        /// <summary>
        /// Writes a self-closing element that carries only attributes and no child content, and
        /// ReadXml depends on that when it advances with a single Read. Dates go through
        /// ToLocalTime and ToString under the current culture, and ReadXml parses them with
        /// Convert.ToDateTime, so writing and reading need the same culture settings.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("BookRight");


            // The two totals are written as plain integer text, unlike every other attribute.
            writer.WriteAttributeString("TotalPercentage", TotalPercentage.ToString());
            writer.WriteAttributeString("PercentageUsed", UserSettings.encryptPassword(String.Format("{0:F3}",PercentageUsed.ToString())));
            writer.WriteAttributeString("FirstUsed", UserSettings.encryptPassword(FirstUsed.ToLocalTime().ToString()));
            writer.WriteAttributeString("LastUsed", UserSettings.encryptPassword(LastUsed.ToLocalTime().ToString()));

            writer.WriteAttributeString("FirstUsedInDay", UserSettings.encryptPassword(FirstUsedInDay.ToLocalTime().ToString()));
            writer.WriteAttributeString("PercentageUsedInDay", UserSettings.encryptPassword(String.Format("{0:F3}",PercentageUsedInDay.ToString())));
            writer.WriteAttributeString("WordsUsedInDay", UserSettings.encryptPassword(WordsUsedInDay.ToString()));

            //Print 
            writer.WriteAttributeString("TotalPercentagePrint", TotalPercentagePrint.ToString());
            writer.WriteAttributeString("PercentageUsedPrint", UserSettings.encryptPassword(String.Format("{0:F3}",PercentageUsedPrint.ToString())));
            writer.WriteAttributeString("FirstUsedPrint", UserSettings.encryptPassword(FirstUsedPrint.ToLocalTime().ToString()));
            writer.WriteAttributeString("LastUsedPrint", UserSettings.encryptPassword(LastUsedPrint.ToLocalTime().ToString()));

            writer.WriteAttributeString("FirstUsedInDayPrint", UserSettings.encryptPassword(FirstUsedInDayPrint.ToLocalTime().ToString()));
            writer.WriteAttributeString("PercentageUsedInDayPrint", UserSettings.encryptPassword(String.Format("{0:F3}",PercentageUsedInDayPrint.ToString())));
            writer.WriteAttributeString("PagesUsedInDayPrint", UserSettings.encryptPassword(PagesUsedInDayPrint.ToString()));
 
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // Acts only when the reader sits on a BookRight element; otherwise nothing is read and
            // the reader does not move.
            if (reader.LocalName == "BookRight")
            {
                // An empty total leaves TotalPercentage at its current value.
                if (reader["TotalPercentage"].Length > 0)
                {
                    TotalPercentage = Convert.ToInt32(reader["TotalPercentage"]);
                }
                string sPercentUsed = UserSettings.decryptPassword(reader["PercentageUsed"]);

                decimal percentUsed;
                if(!String.IsNullOrEmpty(sPercentUsed)) {
                    percentUsed = 0.0m;
                    // TryParse yields 0 for unparseable text, so a corrupt value reads as zero
                    // usage instead of throwing.
                    decimal.TryParse(sPercentUsed,out percentUsed);
                    PercentageUsed = percentUsed;
                }
                else
                {
                    PercentageUsed = 0.0m;
                }
                string sFirstUsed = UserSettings.decryptPassword(reader["FirstUsed"]);
                if(!String.IsNullOrEmpty(sFirstUsed)) {
                    // Convert.ToDateTime throws on text it cannot parse, and that exception
                    // propagates out of ReadXml.
                    FirstUsed = Convert.ToDateTime(sFirstUsed);
                    // Marking the parsed value as Local stops a later ToLocalTime in WriteXml from
                    // shifting it.
                    FirstUsed = DateTime.SpecifyKind(FirstUsed, DateTimeKind.Local);
                }
                else
                {
                    // A missing or empty timestamp defaults to the current time.
                    FirstUsed = DateTime.Now;
                }
    
                string sLastUsed = UserSettings.decryptPassword(reader["LastUsed"]);
                if(!String.IsNullOrEmpty(sLastUsed)) {
                    LastUsed = Convert.ToDateTime(sLastUsed);
                    LastUsed = DateTime.SpecifyKind(LastUsed, DateTimeKind.Local);
                }
                else
                {
                    LastUsed = DateTime.Now;
                }
                //FirstUsedInDay
                string sFirstUsedInDay = UserSettings.decryptPassword(reader["FirstUsedInDay"]);
                if (!String.IsNullOrEmpty(sFirstUsedInDay))
                {
                    DateTime fUsedD = Convert.ToDateTime(sFirstUsedInDay);
                    // Keeps the stored start only if it falls within the last 24 hours. For
                    // example, a start stored 30 hours ago is earlier than Now minus 1440 minutes,
                    // so the window restarts at Now; a start stored 3 hours ago is kept.
                    FirstUsedInDay = DateTime.Now.AddMinutes(-1440d).CompareTo(fUsedD) > 0 ? DateTime.Now : fUsedD;
                    FirstUsedInDay = DateTime.SpecifyKind(FirstUsedInDay, DateTimeKind.Local);
                }
                else
                {
                    FirstUsedInDay = DateTime.Now;
                }
                // PerccentageUsedInDay
                string sPercentUsedInDay = UserSettings.decryptPassword(reader["PercentageUsedInDay"]);
               
                if (!String.IsNullOrEmpty(sPercentUsedInDay))
                {
                    decimal pUsedInDay = 0.0m;
                    decimal.TryParse(sPercentUsedInDay,out pUsedInDay);
                    PercentageUsedInDay = pUsedInDay;
                    // Detects the rollover above: FirstUsedInDay plus 5 seconds is later than Now
                    // when it was just reset to Now, or was stored under 5 seconds ago, so the
                    // daily percentage restarts at zero; a start kept from hours earlier leaves
                    // the stored count. This test must run after FirstUsedInDay is set.
                    if (FirstUsedInDay.AddSeconds(5).CompareTo(DateTime.Now) > 0)
                    {
                        PercentageUsedInDay = 0.0m;
                    }
                }
                else
                {
                    PercentageUsedInDay = 0.0m;
                }
 

                
                string sWordsUsedInDay = UserSettings.decryptPassword(reader["WordsUsedInDay"]);
                if (!String.IsNullOrEmpty(sWordsUsedInDay))
                {
                    int wUsedInDay = 0;
                    Int32.TryParse(sWordsUsedInDay, out wUsedInDay);
                    WordsUsedInDay = wUsedInDay;
                    // Applies the same rollover test to the daily word count.
                    if (FirstUsedInDay.AddSeconds(5).CompareTo(DateTime.Now) > 0)
                    {
                        WordsUsedInDay = 0;
                    }
                }
                else
                {
                    WordsUsedInDay = 0;
                }

                // print
                if (!String.IsNullOrEmpty(reader["TotalPercentagePrint"]))
                {
                    // Reached only when the attribute is present and non-empty; otherwise the
                    // print total keeps its current value.
                    TotalPercentagePrint = Convert.ToInt32(reader["TotalPercentagePrint"]);
                }
                string sPercentUsedPrint = UserSettings.decryptPassword(reader["PercentageUsedPrint"]);

                decimal percentUsedPrint;
                if (!String.IsNullOrEmpty(sPercentUsedPrint))
                {
                    percentUsedPrint = 0.0m;
                    decimal.TryParse(sPercentUsedPrint, out percentUsedPrint);
                    PercentageUsedPrint = percentUsedPrint;
                }
                else
                {
                    PercentageUsedPrint = 0.0m;
                }
                string sFirstUsedPrint = UserSettings.decryptPassword(reader["FirstUsedPrint"]);
                if (!String.IsNullOrEmpty(sFirstUsedPrint))
                {
                    FirstUsedPrint = Convert.ToDateTime(sFirstUsedPrint);
                    FirstUsedPrint = DateTime.SpecifyKind(FirstUsedPrint, DateTimeKind.Local);
                }
                else
                {
                    FirstUsedPrint = DateTime.Now;
                }

                string sLastUsedPrint = UserSettings.decryptPassword(reader["LastUsedPrint"]);
                if (!String.IsNullOrEmpty(sLastUsedPrint))
                {
                    LastUsedPrint = Convert.ToDateTime(sLastUsedPrint);
                    LastUsedPrint = DateTime.SpecifyKind(LastUsedPrint, DateTimeKind.Local);
                }
                else
                {
                    LastUsedPrint = DateTime.Now;
                }
                //FirstUsedInDayPrint
                string sFirstUsedInDayPrint = UserSettings.decryptPassword(reader["FirstUsedInDayPrint"]);
                if (!String.IsNullOrEmpty(sFirstUsedInDayPrint))
                {
                    DateTime fUsedD = Convert.ToDateTime(sFirstUsedInDayPrint);
                    // Applies the same 24-hour window rule to the print counters, which roll over
                    // independently of the reading counters.
                    FirstUsedInDayPrint = DateTime.Now.AddMinutes(-1440d).CompareTo(fUsedD) > 0 ? DateTime.Now : fUsedD;
                    FirstUsedInDayPrint = DateTime.SpecifyKind(FirstUsedInDayPrint, DateTimeKind.Local);
                }
                else
                {
                    FirstUsedInDayPrint = DateTime.Now;
                }
                // PercentageUsedInDayPrint
                string sPercentUsedInDayPrint = UserSettings.decryptPassword(reader["PercentageUsedInDayPrint"]);

                if (!String.IsNullOrEmpty(sPercentUsedInDayPrint))
                {
                    decimal pUsedInDay = 0.0m;
                    decimal.TryParse(sPercentUsedInDayPrint, out pUsedInDay);
                    PercentageUsedInDayPrint = pUsedInDay;
                    if (FirstUsedInDayPrint.AddSeconds(5).CompareTo(DateTime.Now) > 0)
                    {
                        PercentageUsedInDayPrint = 0.0m;
                    }
                }
                else
                {
                    PercentageUsedInDayPrint = 0.0m;
                }



                string sPagesUsedInDay = UserSettings.decryptPassword(reader["PagesUsedInDayPrint"]);
                if (!String.IsNullOrEmpty(sPagesUsedInDay))
                {
                    int pagesUsedInDayPrint = 0;
                    Int32.TryParse(sPagesUsedInDay, out pagesUsedInDayPrint);
                    PagesUsedInDayPrint = pagesUsedInDayPrint;
                    // Pages printed today are zeroed under the same just-reset test on
                    // FirstUsedInDayPrint.
                    if (FirstUsedInDayPrint.AddSeconds(5).CompareTo(DateTime.Now) > 0)
                    {
                        PagesUsedInDayPrint = 0;
                    }
                }
                else
                {
                    PagesUsedInDayPrint = 0;
                }


                // Moves past the self-closing BookRight element. BookRights.ReadXml relies on this
                // to reach the next sibling, and without it that loop would keep reading the same
                // element.
                reader.Read();
            }
        }

        /// <summary>
        /// Returns null, which IXmlSerializable permits; no schema is supplied.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }


    }
}
