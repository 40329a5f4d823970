/*
 * Fills the results table, which has one row of text cells per condition. SetRow writes five
 * values into the first five cells of the row, each with two decimals. ResetRow puts a dash in
 * every cell of the row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MCT.UI
{
    public class ResultTabular : MonoBehaviour
    {
        /// <summary>
        /// Cells of a condition: reaction time left, right, velocity top, bottom, weight symmetry
        /// </summary>
        [Serializable]
        public class Row
        {
            public List<Text> Cells;
        }

        public List<Row> Rows;

        public void SetRow(int conditionIndex, Result result)
        {
            var values = new[]
            {
                result.FootResults.Left.ReactionTime, result.FootResults.Right.ReactionTime,
                result.VelocityTop, result.VelocityBottom, result.WeightSymmetry
            };

            // Two decimals in the current culture, so a reaction time of 0.1234 shows as 0.12.
            for (int i = 0; i < values.Length; i++)
                Rows[conditionIndex].Cells[i].text = values[i].ToString("F2");
        }

        public void ResetRow(int conditionIndex)
        {
            Rows[conditionIndex].Cells.ForEach(cell => cell.text = "-");
        }
    }
}
