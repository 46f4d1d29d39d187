/*
 * Parses the text as XML, replaces each octave element whose value lies outside 0 to 10 with the
 * first in-range octave seen earlier in document order, or with 2 if none has been seen yet, and
 * returns the re-serialized document.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace EvsaRix.Sheetmusic
{
    public static class XMLTools
    {
        public static string NormalizeOctaves(string filecontents)
        {
            try
            {
                // Set once from the first in-range octave and never updated, so octaves 4, 11, 5,
                // -1 become 4, 4, 5, 4.
                string octaveVal = string.Empty;
                XDocument xmlDoc = XDocument.Parse(filecontents);

                xmlDoc.Descendants("octave").ToList().ForEach(f =>
                {
                    if (Convert.ToInt32(f.Value) < 0 || Convert.ToInt32(f.Value) > 10) {
                        if (string.IsNullOrEmpty(octaveVal))
                        {
                            f.Value = "2";
                        }
                        else
                        {
                            f.Value = octaveVal;
                        }
                    }
                    else {
                        if(string.IsNullOrEmpty(octaveVal)){
                            octaveVal = f.Value;                        
                    }
                        return;
                }
                });
                return xmlDoc.ToString();
            }
            catch (Exception ex)
            {
                // Malformed XML, or octave text that Convert.ToInt32 cannot parse, returns the
                // input unchanged and discards every edit already made.
                return filecontents;
            }
        }
    }
}
