using System.Collections.Generic;

namespace SimStore.SimStore2020.API_Dataformat
{
    /// <summary>
    /// A text in several languages, keyed by language code, e.g. { "en": "Chest pain" }.
    /// </summary>
    public class LocaleString : Dictionary<string, string>
    {
    }
}
