/*
 * Builds a form with a four-row, three-column grid and a WGridComboBox, tells the box which cells
 * it serves, and runs the form. The box's two events are handled here: SetItems fills the box's
 * list for the row and column it is given, and CheckItem decides whether a value is refused.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace WGridComboBoxExample
{
	internal static class Program
	{
		private static WGridComboBox.WGridComboBox box;

		[STAThread]
		private static void Main()
		{
			Form form = new Form();
			DataGridView grid = new DataGridView();
			box = new WGridComboBox.WGridComboBox();
			form.Text = "WGridComboBox example";
			form.SetBounds(0, 0, 420, 260);
			grid.SetBounds(10, 10, 380, 190);
			// Without this the grid would show an extra empty row for new entries below the four
			// added rows.
			grid.AllowUserToAddRows = false;
			grid.Columns.Add("name", "Name");
			grid.Columns.Add("colour", "Colour");
			grid.Columns.Add("note", "Note");
			for (int i = 0; i <= 3; i++)
			{
				grid.Rows.Add("Item " + Conversions.ToString(i), "", "");
			}
			form.Controls.Add(box);
			form.Controls.Add(grid);
			// Column 1 in every row, and the cell in column 2, row 0.
			box.SetGrid(ref grid);
			box.SetColVal("1.*;2.0");
			box.SetItemsVal += SetItems;
			box.CheckVal += CheckItem;
			Application.Run(form);
		}

		private static void SetItems(int row, int col)
		{
			// Column 1 gets colours and any other column gets names, each suffixed with the row,
			// so row 2 of column 1 lists "Red 2", "Green 2" and "Blue 2".
			string[] names = (col == 1) ? new string[] { "Red", "Green", "Blue" } : new string[] { "First", "Last" };
			foreach (string name in names)
			{
				box.Items.Add(name + " " + Conversions.ToString(row));
			}
		}

		private static void CheckItem(int row, int col, string strVal, ref bool cancel)
		{
			// An empty value is refused: the box keeps the focus.
			cancel = Operators.CompareString(strVal, "", TextCompare: false) == 0;
		}
	}
}
