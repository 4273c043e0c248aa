/*
 * Holds one named category of a bar chart, with one value per bar in a Hashtable keyed by the bar
 * object. The internal constructor and SaveToDataRow move it to and from typed dataset rows,
 * pairing values with the bars list by position.
 */
using System.Collections;

namespace WelvaRa.Drawings {
    public class BarChartItem {
        #region fields

        public string Name = "";
        public Hashtable Values = new Hashtable();

        #endregion
        #region constructors

        public BarChartItem() { }

        public BarChartItem(string name) {
            Name = name;
        }

        internal BarChartItem(BarChartData.BarChartItemRow dr, ArrayList bars) {
            LoadFromDataSet(dr, bars);
        }

        #endregion

        #region methods

        /// <summary>
        /// The i-th value row goes to the i-th bar, so there must be at least as many value rows as
        /// bars.
        /// </summary>
        private void LoadFromDataSet(BarChartData.BarChartItemRow dr, ArrayList bars) {
            Name = dr.Name;
            var values = dr.GetBarChartItemValueRows();
            Values.Clear();
            var i = 0;
            foreach (BarChartBar bar in bars) {
                Values.Add(bar, values[i].Value);
                i++;
            }
        }

        internal void SaveToDataRow(BarChartData.BarChartItemRow dr, ArrayList bars) {
            dr.Name = Name;
            foreach (BarChartBar bar in bars) {
                var ds = (BarChartData)dr.Table.DataSet;
                var row = ds.BarChartItemValue.NewBarChartItemValueRow();
                ds.BarChartItemValue.Rows.Add(row);
                row.BarChartItemRow = dr;
                // Every bar in the list needs an int entry in Values, or the unboxing cast throws.
                row.Value = (int)Values[bar];
            }
        }

        #endregion
    }
}
