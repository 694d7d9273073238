/*
 * Reads, writes and checks an XML description of a compiled project: its data, project and runtime
 * files, and its builder, compiler and model versions. The holder class keeps one iscpi tree in
 * cpi, replaces it on a successful load and serializes it on save. Loading deserializes the file
 * and then clones the result through a second serializer round trip. The consistency check
 * compares the tree's data file list with the files that actually sit in a data folder next to the
 * description file.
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
    // iSCPI XMLのReadとWriteを行う
    public class InfoSOSA_CompiledProjectInfo
    {
        /// <summary>
        /// Starts as an empty tree, so a holder that was never loaded saves empty elements.
        /// </summary>
        public iscpi cpi = new iscpi();

        /// <summary>
        /// Returns null rather than throwing when the file is missing or is not valid iscpi XML.
        /// </summary>
        public static InfoSOSA_CompiledProjectInfo LoadCompileDataFromFile(string _filename)
        {
            var cpi = new InfoSOSA_CompiledProjectInfo();

            if (!cpi.LoadFile(_filename))
            {
                return null;
            }
            return cpi;

        }

        public void SaveFile(string _fileName)
        {
            // FileMode.Create truncates an existing file. Exceptions propagate; the stream is
            // closed either way.
            using (var fs = new FileStream(_fileName, System.IO.FileMode.Create))
            using (var sw = new System.IO.StreamWriter(fs, Encoding.UTF8))
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add(string.Empty, string.Empty);
                XmlSerializer xs = new XmlSerializer(typeof(iscpi));
                xs.Serialize(sw, cpi, ns);

                sw.Flush();
            }
        }

        public bool LoadFile(string _fileName)
        {
            try
            {
                // XMLファイルをクラスに変換(読めなくてもファイルは閉じる)
                using (var fs = new FileStream(_fileName, System.IO.FileMode.Open))
                {
                    var xe = new XmlSerializer(typeof(iscpi));
                    // cpi is only assigned after deserialization succeeds, so on failure it keeps
                    // its previous contents.
                    cpi = ((iscpi)xe.Deserialize(fs)).Clone();
                }

                return true;
            }
            catch
            {
                // Every exception ends here as false, including file-not-found, access and XML
                // errors.
                return false;
            }
        }

        // iSCPIファイルにファイル名が記載されているかチェック、および実ファイルの存在チェック
        public bool CheckIScpiFileConsistency(string _fileName)
        {
            bool retValue = true;
            if (cpi == null)
            {
                return false;
            }

            if (cpi.data.file.Count <= 0)
            {
                // ファイルが無い
                return false;
            }
    
            // Expects the listed files in a "data" folder next to the iscpi file; without it the
            // check fails.
            var dirInfo = new System.IO.DirectoryInfo(Path.Combine(Path.GetDirectoryName(_fileName), "data"));
            // The count uses only the folder's top-level files, while the loop below walks
            // subfolders too. For example, 2 listed names with 2 top-level files and 1 file in a
            // subfolder pass this count, and then all 3 file names must appear in the list.
            if (!dirInfo.Exists || cpi.data.file.Count != dirInfo.GetFiles().Length)
            {
                // ファイル数が違う
                return false;
            }
            foreach(FileInfo dstFile in dirInfo.GetFiles("*.*", SearchOption.AllDirectories))
            {
                // Matching uses the bare file name with exact case, so a listed name is accepted
                // wherever the file sits in the tree. An empty string returned by Find counts as
                // not found.
                if (string.IsNullOrEmpty(cpi.data.file.Find(delegate (string x)
                    { return x == dstFile.Name; }
                )))
                {
                    // 指定ファイルが見つからない
                    return false;
                }
            }
            return retValue;

        }
    }

    // iSCPIファイル
    [XmlRoot("iscpi")]
    [Serializable]
    public class iscpi
    {
        /// <summary>
        /// These element names and their declaration order define the XML layout that existing
        /// files are read with.
        /// </summary>
        [XmlElement("data")]
        public iscpi_data data = new iscpi_data();          // データファイル

        [XmlElement("project")]
        public iscpi_project project = new iscpi_project();    // プロジェクトファイル

        [XmlElement("runtime")]
        public iscpi_runtime runtime = new iscpi_runtime();    // ランタイムモジュール

        [XmlElement("builder")]
        public iscpi_builder builder = new iscpi_builder();    // ビルドツールバージョン

        [XmlElement("compiler")]
        public iscpi_compiler compiler = new iscpi_compiler();    // コンパイラバージョン

        [XmlElement("Model")]
        public iscpi_model Model = new iscpi_model();    // 型番情報

        /// <summary>
        /// The serializer round trip gives a deep copy, but only of the members the serializer
        /// writes.
        /// </summary>
        public iscpi Clone()
        {
            using (var ms = new MemoryStream())
            {
                var xs = new XmlSerializer(typeof(iscpi));
                xs.Serialize(ms, this);
                ms.Position = 0;
                return (iscpi)xs.Deserialize(ms);
            }
        }
    }

    // データファイル
    [Serializable]
    public class iscpi_data
    {
        [XmlAttribute("folder")]
        public string folder { get; set; }      // どこに保存されているかのフォルダ情報

        /// <summary>
        /// Each list entry becomes its own repeated file element, with no wrapping element.
        /// </summary>
        [XmlElement("file")]
        public List<string> file { get; set;}   // ファイル名

        public iscpi_data()
        {
            // Empty defaults make a new instance write the attribute as empty instead of leaving
            // it out.
            folder = "";
            file = new List<string>();
        }
    }

    // プロジェクトファイル
    [Serializable]
    public class iscpi_project
    {
        [XmlAttribute("folder")]
        public string folder { get; set; }      // どこに保存されているかのフォルダ情報

        [XmlElement("file")]
        public List<string> file { get; set; }   // ファイル

        public iscpi_project()
        {
            folder = "";
            file = new List<string>();
        }
    }

    // ランタイムモジュール
    [Serializable]
    public class iscpi_runtime
    {
        [XmlAttribute("Version")]
         public string Version { get; set; }         // ランタイムモジュールのバージョン

        [XmlElement("file")]
        public string file { get; set; }            // ランタイムモジュールのファイル名

        public iscpi_runtime()
        {
            Version = "";
            file = "";
        }
    }

    // ビルドツールバージョンビューア 
    [Serializable]
    public class iscpi_builder
    {
        [XmlAttribute("Version")]
        public string Version { get; set; }         // ビルドツールバージョン

        [XmlAttribute("DataVersion")]
        public string DataVersion { get; set; }     // ビルドツールバージョン(一致チェック用)

        public iscpi_builder()
        {
            Version = "";
            DataVersion = "";
        }
    }

    // 変換機能バージョン
    [Serializable]
    public class iscpi_compiler
    {
        [XmlAttribute("Version")]
        public string Version { get; set; }         // 変換機能バージョン

        [XmlAttribute("DataVersion")]
        public string DataVersion { get; set; }     // 変換機能バージョン(一致チェック用)

        public iscpi_compiler()
        {
            Version = "";
            DataVersion = "";
        }
    }

    // 型番
    [Serializable]
    public class iscpi_model
    {
        [XmlAttribute("name")]
        public string name { get; set; }            // 作成済み名称

        [XmlAttribute("modelcode")]
        public string modelcode { get; set; }            // 製造型名

        public iscpi_model()
        {
            name = "";
            modelcode = "";
        }
    }

}
