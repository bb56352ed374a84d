/*
 * Contract for kana modifier tables: four string-to-string dictionaries, for dakuten, small
 * letters, both marks, and small with dakuten.
 */
using System;
using System.Collections.Generic;

namespace RalreNor.Screens.Components.Keyboards.Japan.Dakuten
{
    public interface IDakuten
    {
        Dictionary<String, String> BothDakutenHandakuten { get; set; }
        Dictionary<String, String> SmallLetters { get; set; }
        Dictionary<String, String> Dakuten { get; set; }
        Dictionary<String, String> SmallAndDakuten { get; set; }
    }
}
