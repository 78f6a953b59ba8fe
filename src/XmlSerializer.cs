/*
 * Writes an object graph to an XML file by reflection and rebuilds objects from such a file.
 * Serialize wraps output in a File root and recurses: each object becomes an element named by its
 * runtime type, simple public properties become attributes, and list or object properties become a
 * wrapper element named after the property. DeSerialize starts at the root's first child and walks
 * the same shape back, mapping element names to types through Types, while GetProperty turns
 * attribute text into property values. Types must hold every non-string element name before a file
 * is read.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace MelvaTia
{
    public class  XmlSerializer
    {

        /// <summary>
        /// 日志管理
        /// </summary>
        private ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 类型映射表

        /// </summary>
       private Dictionary<String, Type> types = new Dictionary<string, Type>();
        public ILog Logger { get => logger; set => logger = value; }
        /// <summary>
        /// Keys must equal Type.Name, the short name without namespace that Serialize uses as the
        /// element name; an element whose name is missing here comes back as null.
        /// </summary>
        public Dictionary<String, Type> Types { get => types; set => types = value; }

        /// <summary>
        /// 序列化写入文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="o"></param>
        public void Serialize(string fileName, object o)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement fileNode = doc.CreateElement("File");
            // The File root is required because DeSerialize reads DocumentElement.FirstChild, so
            // the object must be the root's first child.
            doc.AppendChild(fileNode);
            Serialize(doc, fileNode, o);
            doc.Save(fileName);
        }

        /// <summary>
        ///  DOM序列化
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="data"></param>
        protected void Serialize(XmlDocument doc, XmlElement parent, object data)
        {
            //创建元素
            XmlElement ele = doc.CreateElement(data.GetType().Name);
            // The element is named by the runtime type, so an int list item becomes
            // <Int32>5</Int32> and a subclass keeps its own name; data must not be null, as
            // GetType is called on it first.
            parent.AppendChild(ele);
            Type type = data.GetType();
            //基本数据类型
            if (type.Equals(typeof(bool)) || type.Equals(typeof(int)) || type.Equals(typeof(uint)) || type.Equals(typeof(long)) || type.Equals(typeof(double)) || type.Equals(typeof(float)) || type.Equals(typeof(string)) || type.Equals(typeof(DateTime)) || type.IsEnum)
            {
                if (data != null)
                {
                    // ToString and the parsing in GetProperty both use the current culture, so
                    // numbers and dates read back as written only under the same culture settings.
                    ele.InnerText = data.ToString();
                }
            }
            else {

                PropertyInfo[] infos=type.GetProperties();
                foreach(PropertyInfo info in infos)
                {
                    try
                    {
                        //如果需要忽略改属性则忽略
                        object[] attrs = info.GetCustomAttributes(typeof(XmlIgnoreAttribute), true);
                        // Properties marked XmlIgnore, including through inheritance, are left out
                        // of the file.
                        if (attrs != null && attrs.Length > 0)
                        {
                            continue;
                        }
                        //获取属性类型
                        Type attrType = info.PropertyType;
                        if (typeof(IList).IsAssignableFrom(attrType))
                        {
                            IList list=info.GetValue(data, null) as IList;
                            XmlElement children = doc.CreateElement(info.Name);
                            ele.AppendChild(children);
                            // Each item becomes its own element under the wrapper, e.g. a Points
                            // property holding two Foo objects gives <Points><Foo .../><Foo
                            // .../></Points>.
                            foreach (object item in list)
                            {
                               
                                Serialize(doc, children, item);
                            }
                        }
                        else if (attrType.Equals(typeof(bool))
                          || attrType.Equals(typeof(int))
                          || attrType.Equals(typeof(uint))
                          || attrType.Equals(typeof(long))
                          || attrType.Equals(typeof(double))
                          || attrType.Equals(typeof(float))
                          || attrType.Equals(typeof(string))
                          || attrType.Equals(typeof(DateTime))
                          || attrType.IsEnum
                          )
                        {
                            XmlAttribute attribute = doc.CreateAttribute(info.Name);
                            object attrValue = info.GetValue(data, null);
                            if (attrValue != null)
                            {
                                attribute.Value = attrValue.ToString();
                            }
                            // The attribute is appended even when the value is null, with empty
                            // text, so a null string property reads back as an empty string.
                            ele.Attributes.Append(attribute);
                        }
                        else
                        {
                            object value = info.GetValue(data, null);
                            // Null object properties are omitted entirely, so on reading they keep
                            // whatever the constructor set.
                            if (value != null)
                            {
                                // Nested objects are wrapped twice, e.g. <Owner><Person
                                // .../></Owner>: the property name outside, the value's type name
                                // inside; DeSerialize reads the wrapper's first child to match.
                                XmlElement children = doc.CreateElement(info.Name);
                                ele.AppendChild(children);
                                Serialize(doc, children, value);
                            }
                        }
                    }catch(Exception ex)
                    {
                        // A failure in one property is printed and the loop moves on to the next
                        // one, so the rest of the object is still written.
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 解析文件
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
       public object DeSerialize(string file)
        {
            //加载文档
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);

            // DocumentElement is the File root written by Serialize; its first child is the stored
            // object.
            XmlNode node = doc.DocumentElement.FirstChild;
           
            return DeSerialize(node);
        }

        /// <summary>
        /// 从xml属性赋值
        /// </summary>
        /// <param name="data">目标对象</param>
        /// <param name="info">属性描述信息</param>
        /// <param name="attr">xml属性</param>
        protected void GetProperty(Object data, PropertyInfo info, XmlAttribute attr)
        {
            // Any parse or conversion failure is logged and the property keeps the value it had
            // before.
            try
            {
                string attrValue = attr.Value;
                if (info.PropertyType == typeof(System.Boolean))
                {
                    // bool.Parse accepts the True or False text ToString wrote,
                    // case-insensitively; an empty value throws and is logged.
                    bool boolValue = bool.Parse(attrValue);
                    info.SetValue(data, boolValue, null);
                }
                if (info.PropertyType == typeof(System.String))
                {
                    info.SetValue(data, attrValue, null);
                }
                if (info.PropertyType == typeof(Int32))
                {
                    int intValue = 0;
                    // An empty or missing attribute gives 0 rather than a parse error; the numeric
                    // branches below follow the same rule.
                    if (attrValue != null && attrValue != "")
                    {
                        intValue=Int32.Parse(attrValue);
                    }
                    info.SetValue(data, intValue, null);
                }
                if (info.PropertyType == typeof(UInt32))
                {
                    uint uintValue = 0;
                    if (attrValue != null && attrValue != "")
                    {
                        uintValue=uint.Parse(attrValue);
                    }
                    info.SetValue(data, uintValue, null);
                }
                if (info.PropertyType == typeof(Int64))
                {
                    long longValue = 0;
                    if (attrValue != null && attrValue != "")
                    {
                        longValue = long.Parse(attrValue);
                    }
                    info.SetValue(data, longValue, null);
                }
                if (info.PropertyType == typeof(Single))
                {
                    float floatValue =0;
                    if (attrValue != null && attrValue != "")
                    {
                        floatValue=float.Parse(attrValue);
                    }
                    info.SetValue(data, floatValue, null);
                }
                if (info.PropertyType == typeof(Double))
                {
                    double doubleValue = 0;
                    if (attrValue != null && attrValue != "")
                    {
                        doubleValue=double.Parse(attrValue);
                    }
                    info.SetValue(data, doubleValue, null);
                }

                if (info.PropertyType == typeof(DateTime))
                {
                    // An empty date falls back to the current time, not DateTime.MinValue.
                    DateTime dateTime = DateTime.Now;
                    if (attrValue != null && attrValue != "")
                    {
                        dateTime=DateTime.Parse(attrValue);
                    }
                    info.SetValue(data, dateTime, null);

                }

                // Enum.Parse takes the names ToString wrote, including comma-separated names for
                // combined flags such as "output, both"; property types no branch matches are left
                // unchanged.
                if (info.PropertyType.IsEnum)
                {
                    //判断是枚举类型
                    info.SetValue(data,  Enum.Parse(info.PropertyType, attrValue), null);
                }

            }
            catch (Exception ex)
            {
                logger.Error("属性" + info.Name + "错误", ex);
            }
        }
        /// <summary>
        /// DOM解析
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        protected object DeSerialize(XmlNode ele)
        {
            // String is handled before the map lookup because a string list item is written as
            // <String>text</String> and needs no Types entry.
            if (ele.Name == "String")
            {
                return ele.InnerText;
            }
            String type = ele.Name;
             // Unknown element names give null: a list skips such items, while an object property
             // is set to null.
             if (!types.ContainsKey(type))
            {
                return null;
            }
            Type t = types[type];
            // The mapped type needs a public parameterless constructor for
            // Activator.CreateInstance.
            object data = Activator.CreateInstance(t);
            foreach (XmlAttribute attr in ele.Attributes)
            {
                // Attribute names are matched to public properties by exact, case-sensitive name;
                // attributes with no matching property are ignored.
                PropertyInfo info = t.GetProperty(attr.Name);
                if (info != null)
                {
                    GetProperty(data,info,attr);
                }
            }
            foreach (XmlNode child in ele.ChildNodes)
            {
                PropertyInfo info = t.GetProperty(child.Name);
                if (info != null)
                {
                    if (typeof(IList).IsAssignableFrom(info.PropertyType))
                    {
                        // The list is not created here: the property must already hold a list
                        // instance, or every item is dropped.
                        IList list = info.GetValue(data, null) as IList;
                        foreach (XmlNode c in child.ChildNodes)
                        {
                            object o=DeSerialize(c);
                            if(list!=null && o!=null)
                            {
                                list.Add(o);
                            }
                          
                        }
                    }
                    else
                    {
                        // FirstChild is the element named after the value's runtime type, resolved
                        // through Types like any other element.
                        object o=DeSerialize(child.FirstChild);
                        info.SetValue(data, o, null);
                    }
                }
            }
            return data;
        }
    }      
}
