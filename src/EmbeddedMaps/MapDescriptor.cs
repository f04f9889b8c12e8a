/*
 * Loads a map stored as an embedded CSV resource into a MapDescriptor: the first line names the
 * MapType, the second holds start scores per faction as a flat JSON-like object, and all remaining
 * text becomes the field lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using garvoVo.Logic.TXM.Model;

namespace garvoVo.Logic.TXM.EmbeddedMaps
{
    [Serializable]
    public class MapDescriptor
    {
        public MapType MapType { get; set; }

        public String[] Fields { get; set; }

        public Dictionary<FactionType, Int32> StartScores { get; set; }

        public String Name { get; set; }
    }

    public class MapReader
    {
        public static MapDescriptor ReadMap(Assembly containigAssembly, String mapname)
        {
            // The resource name is this namespace prefix plus mapname plus ".csv", so mapname must
            // match the embedded file name exactly.
            using (Stream stream = containigAssembly.GetManifestResourceStream("garvoVo.Logic.TXM.EmbeddedMaps." + mapname + ".csv"))
            {
                if (stream == null)
                {
                    throw new Exception("Map " + mapname + " not found as embedded ressource.");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    String maptype = reader.ReadLine();
                    String startScoreJson = reader.ReadLine();
                    
                    // Removing carriage returns first lets CRLF and LF files split the same way; a
                    // trailing newline leaves a final empty entry, e.g. "a\r\nb\r\n" gives "a",
                    // "b" and "".
                    String[] mapLines = reader.ReadToEnd().Replace("\r","").Split('\n');

                    return new MapDescriptor
                    {
                        Fields = mapLines,
                        MapType = (MapType) Enum.Parse(typeof (MapType), maptype),
                        StartScores = DeserializeStartScoreJson(startScoreJson),
                        Name = mapname
                    };
                }
            }
        }

        private static Dictionary<FactionType, Int32> DeserializeStartScoreJson(String json)
        {
            var dict = new Dictionary<FactionType, Int32>();
            // Parsed by plain string splitting: {"Name":20} becomes Name:20, then Name must be a
            // FactionType member and 20 an integer, or Enum.Parse or Convert.ToInt32 throws; a
            // repeated key keeps the last value.
            json = json.Trim('{', '}');
            json = json.Replace("\"", "");
            String[] pairs = json.Split(',');

            foreach (String pair in pairs)
            {
                String[] split = pair.Split(':');
                dict[(FactionType) Enum.Parse(typeof (FactionType), split[0].Trim())] = Convert.ToInt32(split[1]);
            }

            return dict;
        }
    }
}
