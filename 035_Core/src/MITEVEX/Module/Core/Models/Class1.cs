/*
 * Gives the shortcut XML its shape for XmlSerializer: a root List element holding Form and
 * UserControl arrays. Each array holds KeyGesture elements whose Name and Key attributes the
 * helper matches and parses.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MITEVEX.Module.Core.Models
{
    public class KeyItem
    {

        [XmlAttribute("Name")]
        public String name { get; set; }

        [XmlAttribute("Key")]
        public String Key { get; set; }

    }


    [XmlRoot("List")]
    public class KeyList
    {
        [XmlArray("Form")]
        [XmlArrayItem("KeyGesture")]
        public List<KeyItem> FormList { get; set; }

        [XmlArray("UserControl")]
        [XmlArrayItem("KeyGesture")]
        public List<KeyItem> UserControlList { get; set; }

    } 
}
