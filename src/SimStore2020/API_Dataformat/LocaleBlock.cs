/*
 * Reads localized rich-text blocks from JSON and renders them as HTML fragments.
 * LocalBlockSerializer turns a JSON array into a LocaleBlock whose map holds one "en" list.
 * Strings in the array become value entries, and objects keep their items, content and file parts.
 * LocaleBlock.ToHTML picks one language list with fallbacks. It then asks each LocalBlockItemList,
 * and through it each LocalBlockItem and file link, to append markup to one shared StringBuilder.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Linq;

namespace SimStore.SimStore2020.API_Dataformat
{

    /// <summary>
    /// The attribute routes JSON for this type through LocalBlockSerializer, so a block arrives as
    /// an array and ends up under the en key.
    /// </summary>
    [JsonConverter(typeof(LocalBlockSerializer))]
    public class LocaleBlock
    {
        /// <summary>
        /// Maps a language key to that language's ordered list of content entries. getTranslations
        /// treats keys starting with an underscore as internal.
        /// </summary>
        public Dictionary<string, List<LocalBlockItemList>> map { get; set; }

        public LocaleBlock()
        {
            map = new Dictionary<string, List<LocalBlockItemList>>();
        }

        public Dictionary<string, List<LocalBlockItemList>> getTranslations()
        {
            Dictionary<string, List<LocalBlockItemList>> filteredMap = new Dictionary<string, List<LocalBlockItemList>>();

            // Remove all translation values which seem to be internal.
            foreach (KeyValuePair<string, List<LocalBlockItemList>> elem in map)
            {
                if (!elem.Key.StartsWith(@"_"))
                {
                    filteredMap[elem.Key] = elem.Value;
                }
            }

            return filteredMap;
        }

        /// <summary>
        /// Falls back from the requested language to en, then to whichever list the dictionary
        /// enumerates first, and returns null only for an empty map. Example: with de and en
        /// present, fr gives the en list; with only de present, fr gives the de list.
        /// </summary>
        public List<LocalBlockItemList> getLanguageItem(string language)
        {
            List<LocalBlockItemList> titems;

            if (!(map.TryGetValue(language, out titems) || map.TryGetValue("en", out titems)))
            {
                if (map.Values.Count > 0)
                {
                    return map.Values.First();
                }
                return null;
            }

            return titems;
        }

        /// <summary>
        /// Concatenates the HTML of every entry in the chosen language in list order, and returns
        /// an empty string when no language list exists.
        /// </summary>
        public string ToHTML(ScenarioSimplified scenario, string locale)
        {
            StringBuilder sb = new StringBuilder();

            List<LocalBlockItemList> items = getLanguageItem(locale);
            if(items == null)
            {
                return "";
            }

            foreach (LocalBlockItemList item in items)
            {
                item.ToHTML(scenario, sb);
            }

        
            return sb.ToString();
        }
    }

    public class LocalBlockSerializer :  JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // not used but needs to be present
        }
        /// <summary>
        /// Builds a LocaleBlock from a JSON array. Any failure, including a token that is not an
        /// array, is logged and yields null instead of an exception; a JSON null also yields null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {

            try
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                
                JArray block = JArray.Load(reader);

                var result = new LocaleBlock();
                var enBlock = new List<LocalBlockItemList>();
                // Every entry goes under en, because the array carries no language key.
                result.map["en"] = enBlock;

                if (block.Type == JTokenType.Array)
                {
                    foreach (var item in block.Children())
                    {
                        if (item.Type == JTokenType.String)
                        {
                            // A plain string becomes an entry with only value set.
                            enBlock.Add(new LocalBlockItemList { value = item.ToObject<string>() });
                        }
                        else if (item.Type == JTokenType.Object)
                        {
                            // For an object, only items, content and file are read, so other
                            // properties such as _type stay unset. Array entries that are neither
                            // strings nor objects are skipped.
                            var itemList = new LocalBlockItemList();
                            foreach (var child in item.Children())
                            {
                                if (child is JProperty property)
                                {
                                    if (property.Name == "items")
                                        itemList.items = property.Value.ToObject<List<LocalBlockItemList.LocalBlockItem>>();
                                    if (property.Name == "content")
                                        itemList.content = property.Value.ToObject<List<string>>();
                                    if (property.Name == "file")
                                        itemList.file = property.Value.ToObject<ReferencedAttachmentFile>();
                                }
                            }
                            enBlock.Add(itemList);
                        }

                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Log.Error(e, "SimStore2020, unreadable locale block");
            }

            return null;
        }

        /// <summary>
        /// Reports the converter as applicable to strings, string lists and LocalBlockItem lists.
        /// When attached through the JsonConverter attribute on LocaleBlock, Json.NET applies it to
        /// LocaleBlock without asking this method.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string) || objectType == typeof(List<string>) || objectType == typeof(List<LocalBlockItemList.LocalBlockItem>);
        }
    }

 
   


    /// <summary>
    /// One content entry of a block: nested titled items, strings appended as they are, a plain
    /// value and a file link, any of which may be null.
    /// </summary>
    public class LocalBlockItemList
    {
        public string _type { get; set; }


        public List<LocalBlockItem> items { get; set; }


        public List<string> content { get; set; }


        public string value { get; set; }


        public ReferencedAttachmentFile file { get; set; }

        /// <summary>
        /// Appends items, then content, then value, then the file link, so that order is the order
        /// in the output; null parts are skipped. The file link comes from
        /// ReferencedAttachmentFile.ToHTML, which resolves the asset ref to a local scenario file
        /// path.
        /// </summary>
        public  void ToHTML(ScenarioSimplified scenario, StringBuilder sb)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.ToHTML(sb);
                }
            }

            if (content != null)
            {
                foreach (string contentitem in content)
                {
                    sb.Append(contentitem);
                }
                
            }

            if (value != null)
            {
                sb.Append(value);
            }

            if (file != null)
            {
                file.ToHTML(scenario, sb);
            }
        }

        /// <summary>
        /// A titled entry whose attachment is not rendered in ToHTML; FindFileURLs reads the
        /// attachment to download its file.
        /// </summary>
        public class LocalBlockItem
        {
            public string _type { get; set; }


            public string title { get; set; }


            public List<string> body { get; set; }


            public ReferencedAttachmentFile attachment { get; set; }


            /// <summary>
            /// With a title, the body is wrapped in a details element whose summary is the title,
            /// appended without encoding. Without a title, the body strings are appended bare.
            /// </summary>
            public void ToHTML(StringBuilder sb)
            {
                if (title != null)
                {
                    sb.Append("<details><summary>" + title + "</summary>");
                }

                if (body != null)
                {
                    foreach (string contentitem in body)
                    {
                        sb.Append(contentitem);
                    }
                }

                if (title != null)
                {
                    sb.Append("</details>");
                }
            }
        }
    }
}
