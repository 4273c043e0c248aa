/*
 * Builds a chart object from XML written by a chart's SaveToDataSet. The bytes are read twice:
 * first into a plain DataSet only to get the ChartType row's DsType and Type names, then into a
 * new instance of the typed DataSet named by DsType. That set is passed to the public constructor
 * of the chart class named by Type.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data;
using System.Xml;

namespace WelvaRa.Drawings {
    public class ChartLib {
        public static IVectorImage GetChartFromDataSet(string fileName) {
            using (var fs = File.OpenRead(fileName)) {
                var bts = new byte[fs.Length];
                fs.Read(bts, 0, bts.Length);
                var img = GetChartFromDataSet(bts);
                fs.Close();
                return img;
            }
        }

        public static IVectorImage GetChartFromDataSet(byte[] bytes) {
            var settings = new XmlReaderSettings();
            // DTDs are skipped, and with no resolver no external resources are fetched while
            // reading.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;

            var ms = new MemoryStream(bytes);
            var ds = new DataSet();
            ds.ReadXml(XmlReader.Create(ms, settings));
            if (ds.Tables.Contains("ChartType") && (ds.Tables["ChartType"].Rows.Count > 0)) {
                var dstype = ds.Tables["ChartType"].Rows[0]["DsType"].ToString();
                var t = Type.GetType(dstype);
                // A missing ChartType table, an unknown type name or a type of the wrong kind
                // makes the method return null.
                if (t == null || !typeof(DataSet).IsAssignableFrom(t))
                    return null;
                ds =
                    (DataSet)t.InvokeMember(null, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public, null, null, new object[0]);

                // A fresh stream is needed because the first read consumed the earlier one.
                ms = new MemoryStream(bytes);
                ds.ReadXml(XmlReader.Create(ms, settings));
                var type = ds.Tables["ChartType"].Rows[0]["Type"].ToString();
                t = Type.GetType(type);
                if (t == null || !typeof(IVectorImage).IsAssignableFrom(t))
                    return null;
                return (IVectorImage)t.InvokeMember(null, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public, null, null, new object[] { ds });
            }
            return null;
        }
    }
}
