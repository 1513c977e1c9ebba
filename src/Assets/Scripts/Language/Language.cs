/*
 * Data shapes for XML serialisation: a string-to-string dictionary and id/value attribute pairs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class Language
{
    [XmlAttribute("dictionary")]
    public Dictionary<string, string> dictionary;
}


public class LangItem
{
    [XmlAttribute]
    public string id;

    [XmlAttribute]
    public string value;

}
