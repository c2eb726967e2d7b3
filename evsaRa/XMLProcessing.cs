/*
 * Turns an incoming XML string into a DataSet and builds an XML reply with a Response root holding
 * Code, Message and, for normal replies, a data element. A caller first calls ReadXmlStr, which
 * either fills Ds_InputData or records the reason in ErrorInfo. It then sets Code, Message and
 * HtDataList, and calls CreateBackXML to fill BackXmlStr. GetErrorXML builds a failure reply from
 * the same message field. Both builders serialise through getXmlString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Data;
using System.Web;
using System.Collections;

namespace evsaRa
{
    /// <summary>
    /// XML数据处理类，读传入的XML字符串数据，
    /// 并加载到DataSet数据集中，生成返回XML字符串。
    /// </summary>
    public class XMLProcessing
    {
        //xml格式错误描述。
        string error_info = "";
        //执行业务事务报错消息，成功为空。
        string message = "";
        //执行业务事务状态码，0表示失败。
        int code;
        //根据查询SQL返回的结果值。
        List<Hashtable> ht_data_list = new List<Hashtable>();

        //传入xml数据数据集类。
        DataSet ds_input_data;
        //生成xml返回字符串。
        string back_xml_str = "";

        /// <summary>
        /// Null until ReadXmlStr gets past its empty-input check; after a failed parse it still
        /// refers to the DataSet created in that call.
        /// </summary>
        public DataSet Ds_InputData
        {
            get { return ds_input_data; }
        }
        /// <summary>
        /// If Code is never set, code stays 0 and CreateBackXML writes 0.
        /// </summary>
        public int Code
        {
            set { code = value; }
        }
        public string Message
        {
            set { message = value; }
        }
        /// <summary>
        /// The setter appends rather than replaces, so assigning twice emits the rows of both
        /// lists; nothing here clears the list. Assigning null makes AddRange throw
        /// ArgumentNullException.
        /// </summary>
        public List<Hashtable> HtDataList
        {
            set
            {
                ht_data_list.AddRange(value);
            }

        }
 
        public string BackXmlStr
        {
            get { return back_xml_str; }
        }

        public string ErrorInfo
        {
            get { return error_info; }
        }

        /// <summary>
        /// 生成异常信息xml字符串，返回给客户端。
        /// </summary>
        public string GetErrorXML
        {
            // Same shape as CreateBackXML, but Code is always "0" and there is no data element;
            // Message is empty unless it was set first.
            get
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlElement xe_response;

                xe_response = xmldoc.CreateElement("", "Response", "");
                xmldoc.AppendChild(xe_response);
                // Finds the Response element appended just above, so root is xe_response itself.
                XmlNode root = xmldoc.SelectSingleNode("Response");

                XmlElement xe_code = xmldoc.CreateElement("Code");
                xe_code.InnerText = "0";
                XmlElement xe_message = xmldoc.CreateElement("Message");
                xe_message.InnerText = message;
                
                root.AppendChild(xe_code);
                root.AppendChild(xe_message);

                return getXmlString(xmldoc);
            }
        }

        /// <summary>
        /// 将传入的xml字符串加载到数据集中。
        /// </summary>
        /// <param name="xmlStr">传入xml数据字符串。</param>
        /// <returns></returns>
        public bool ReadXmlStr(string xmlStr)
        {
            try
            {
                // Null and empty input both set error_info and return false without creating a
                // DataSet.
                if (xmlStr != null && xmlStr != "")
                {
                    StringReader stread = null;
                    XmlTextReader xtr = null;

                    try
                    {
                        ds_input_data = new DataSet();
                        stread = new StringReader(xmlStr);
                        xtr = new XmlTextReader(stread);
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // named in the input.
                        xtr.XmlResolver = null;
                        // Example: <Root><Row><A>1</A></Row><Row><A>2</A></Row></Root> yields a
                        // table "Row" with a column A and two rows.
                        ds_input_data.ReadXml(xtr, XmlReadMode.InferSchema);     //忽略传入的内联架构，按数据推断（均为字符串列）

                        return true;
                    }
                    catch (Exception err)
                    {
                        error_info = "读取传入XML字符串到DataSet出错：" + err.Message;
                        return false;
                    }
                    finally
                    {
                        // xtr is assigned right after stread, so when xtr exists both readers get
                        // closed here.
                        if (xtr != null)
                        {
                            xtr.Close();
                            stread.Close();
                            stread.Dispose();
                        }
                    }
                }
                else
                {
                    error_info = "当前传入xml数据为空";
                    return false;
                }
            }
            catch (Exception err)
            {
                // Catches exceptions thrown outside the inner try, such as from the cleanup in the
                // finally block.
                error_info = "解析传入XML数据出错：" + err.Message;
                return false;
            }
        }

        /// <summary>
        /// 创建成返回的xml字符串。
        /// 返回格式：
        /// <Response><Code>0</Code><Message>result message</Message><data><Row><key1>value1</key1><key2>value2</key2></Row></data></Response>
        /// </summary>
        /// <returns></returns>
        public bool CreateBackXML()
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlElement xe_response;

                xe_response = xmldoc.CreateElement("", "Response", "");
                xmldoc.AppendChild(xe_response);
                XmlNode root = xmldoc.SelectSingleNode("Response");

                XmlElement xe_code = xmldoc.CreateElement("Code");
                xe_code.InnerText = code.ToString();
                XmlElement xe_message = xmldoc.CreateElement("Message");
                xe_message.InnerText = message;
                XmlElement xe_data = xmldoc.CreateElement("data");

                if (ht_data_list.Count > 0)
                {
                    // Each Hashtable becomes one Row and each key becomes a child element.
                    // Example: {id=5, name="a"} gives <Row><id>5</id><name>a</name></Row>, in
                    // Hashtable enumeration order. A non-string key or an invalid XML name throws,
                    // and so does a null value at ToString; the catch below then returns false.
                    for (int i = 0; i < ht_data_list.Count; i++)
                    {
                        XmlElement xe_rows = xmldoc.CreateElement("Row");
                        foreach (string key in ht_data_list[i].Keys)
                        {
                            XmlElement xe_row = xmldoc.CreateElement(key);
                            xe_row.InnerText = ht_data_list[i][key].ToString();
                            xe_rows.AppendChild(xe_row);
                        }
                        xe_data.AppendChild(xe_rows);
                    }
                }
                root.AppendChild(xe_code);
                root.AppendChild(xe_message);
                // data is appended even when there are no rows, giving an empty element.
                root.AppendChild(xe_data);

                // getXmlString reports its own failures as returned text, so this can store that
                // text while the method still returns true.
                back_xml_str = getXmlString(xmldoc);

                return true;
            }
            catch (Exception err)
            {
                error_info = "生成返回XML字符串出错：" + err.Message;

                return false;
            }
        }

        /// <summary>
        /// 获取xml格式字符串。
        /// </summary>
        /// <param name="xmldoc">指定xmldoc。</param>
        /// <returns></returns>
        private string getXmlString(XmlDocument xmldoc)
        {
            try
            {
                MemoryStream mstream = new MemoryStream();
                // A null encoding writes UTF-8 and leaves the encoding attribute out of the
                // declaration, which the Replace below adds back.
                XmlTextWriter xmltw = new XmlTextWriter(mstream, null);
                xmltw.Formatting = Formatting.Indented;
                xmldoc.Save(xmltw);
                StreamReader sreader = new StreamReader(mstream, Encoding.UTF8);
                // Save leaves the stream at its end, so it is rewound before reading.
                mstream.Position = 0;
                string xmlString = sreader.ReadToEnd();
                sreader.Close();
                mstream.Close();
                return xmlString.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            }
            catch (Exception err)
            {
                // Failures come back as text instead of an exception, so callers cannot tell them
                // apart from XML by type.
                return "生成字符串格式xml数据出错：" + err.Message;
            }
        }

    }
}
