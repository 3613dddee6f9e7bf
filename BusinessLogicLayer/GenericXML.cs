using System;
using System.IO;
using System.Web;
using System.Xml;

namespace BusinessLogicLayer
{
    public class GenericXML
    {
        public enum XWhichMethod { GetXmlData }

        // Writes the records of all the files into one file of the folder, rewritten on each call, and returns its path.
        public string AppendXMLFiles(string folder, string[] files)
        {
            XmlDocument allRecords = new XmlDocument();
            allRecords.LoadXml("<NewDataSet />");
            foreach (string file in files)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlNode record in doc.DocumentElement.SelectNodes("*"))
                {
                    allRecords.DocumentElement.AppendChild(allRecords.ImportNode(record, true));
                }
            }
            string path = Path.Combine(folder, "KraVerificationList.xml");
            allRecords.Save(path);
            return path;
        }

        // For each node at nodePath (every one when row is -1, else the one at row), the text of its child element at column.
        public String[,] XmlMethods(XWhichMethod whichMethod, string folder, string fileName, string nodePath, string[] values, int row, int column)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(HttpContext.Current.Server.MapPath(folder + fileName));
            XmlNodeList nodes = doc.SelectNodes(nodePath);
            int first = row == -1 ? 0 : row;
            int count = row == -1 ? nodes.Count : 1;
            String[,] data = new String[count, 1];
            for (int i = 0; i < count; i++)
            {
                data[i, 0] = nodes[first + i].SelectNodes("*")[column].InnerText;
            }
            return data;
        }
    }
}
