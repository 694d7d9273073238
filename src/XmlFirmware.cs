/*
 * Loads a Models.xml file from a root folder and looks up firmware items by model name and item
 * ID. FirmwareSelector deserializes the file once in its constructor into an isfw tree, cloned
 * through a second serializer round trip, and answers FindModel from that tree.
 * isfw_model.FindItem then picks an item, for example by one of the ID constants on isfw_item.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Security;

namespace FenlaVex
{
    // Models.XMLを参照して、ファームウェアを選択する
    public class FirmwareSelector
    {
        protected isfw fw = new isfw();
        /// <summary>
        /// A missing or malformed file throws out of the constructor, so a selector only exists
        /// with a loaded model list.
        /// </summary>
        public FirmwareSelector(string _rootPath)
        {
            // ファイル名に対してセレクトする
            string filename = Path.Combine(_rootPath, "Models.xml");
            LoadFile(filename);
        }

        /// <summary>
        /// Returns null when no model has exactly this name.
        /// </summary>
        public isfw_model FindModel(string _name)
        {
            return fw.FindModel(_name);
        }

        /// <summary>
        /// Writes fw as UTF-8 XML without the default xsi and xsd declarations, overwriting any
        /// existing file.
        /// </summary>
        private void SaveFile(string _fileName)
        {
            var fs = new FileStream(_fileName, System.IO.FileMode.Create);
            var sw = new System.IO.StreamWriter(fs, Encoding.UTF8);
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

            ns.Add(string.Empty, string.Empty);
            XmlSerializer xs = new XmlSerializer(typeof(isfw));
            xs.Serialize(sw, fw, ns);

            sw.Flush();
            sw.Close();
            fs.Close();
        }

        private void LoadFile(string _fileName)
        {
            // Unlike the iscpi loader, errors here are not caught; the file is closed either way.
            using (var fs = new FileStream(_fileName, System.IO.FileMode.Open))
            {
                var xe = new XmlSerializer(typeof(isfw));
                fw = ((isfw)xe.Deserialize(fs)).Clone();
            }
        }
    }

    // Models.xml
    [Serializable]
    [XmlRoot("Models")]
    public class isfw
    {
        /// <summary>
        /// Each model is a repeated Model element directly under the root, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("Model")]
        public List<isfw_model> Model { get; set; }

        public isfw()
        {
            Model = new List<isfw_model>();
        }
        public isfw Clone()
        {
            isfw fw = null;
            using (var ms = new MemoryStream())
            {
                var xs = new XmlSerializer(typeof(isfw));
                xs.Serialize(ms, this);
                ms.Position = 0;
                fw = (isfw)xs.Deserialize(ms);
            }
            return fw;
        }
        /// <summary>
        /// A linear search with ordinal, case-sensitive comparison; with duplicate names, the first
        /// in file order wins.
        /// </summary>
        public isfw_model FindModel(string _name)
        {
            for (int i = 0; i < Model.Count; i ++ )
            {
                isfw_model Dst = Model[i];
                if (Dst.name == _name)
                {
                    return Dst;
                }
            }
            return null;
        }
    }
    
    [Serializable]
    public class isfw_model
    {
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlElement("Item")]
        public List<isfw_item> Item { get; set; }

        public isfw_model()
        {
            name = "";
            Item = new List<isfw_item>();
        }

        public isfw_item FindItem(string _ID)
        {
            for (int i = 0; i < Item.Count; i++)
            {
                isfw_item Dst = Item[i];
                if (Dst.ID == _ID)
                {
                    return Dst;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class isfw_item
    {
        /// <summary>
        /// These values are compared with the ID attribute by FindItem, which needs an exact match
        /// including case and spacing.
        /// </summary>
        public const string ID_RUNTIME = "Runtime";
        public const string ID_SYSTEM_FW = "System F/W";
        public const string ID_BOOTLOADER = "Bootloader";

        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlAttribute("file")]
        public string file { get; set; }

        [XmlAttribute("ID")]
        public string ID { get; set; }

        public isfw_item()
        {
            Version = "";
            file = "";
            ID = "";
        }
    }
}
