/*
 * Overlays a combo box on selected cells of a DataGridView so they are edited through a drop-down.
 * SetGrid hooks the grid's events, and SetColVal chooses which whole columns or single cells get
 * the overlay. When such a cell is entered or starts editing, the box is moved over the cell,
 * filled by SetItemsVal, seeded with text, shown and focused. On leaving the box, CheckVal may
 * veto the text, and Validated then writes the text into the cell and hides the box. SetGrid must
 * be called before any cell is entered.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace WGridComboBox
{
	public class WGridComboBox : ComboBox
	{
		public delegate void CheckValEventHandler(int row, int col, string strVal, ref bool cancel);

		public delegate void SetItemsValEventHandler(int row, int col);

		public int curCol;
		public int curRow;
		private DataGridView grid;
		private string oldCellVal;
		/// <summary>
		/// Keys are column indexes as strings, marking every cell of that column.
		/// </summary>
		private Collection colNeed;
		/// <summary>
		/// Keys are "column.row" strings, marking single cells.
		/// </summary>
		private Collection cellNeed;
		private int preKey;
		private bool isKeyDown = true;

		[DllImport("user32", EntryPoint = "MapVirtualKeyA", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int MapVirtualKey(int wCode, int wMapType);

		public event SetItemsValEventHandler SetItemsVal;

		public event CheckValEventHandler CheckVal;

		public void SetGrid(ref DataGridView srcGrid)
		{
			FlatStyle = FlatStyle.Flat;
			grid = srcGrid;
			grid.CellEnter += CellEnter;
			grid.CellLeave += CellLeave;
			grid.CellValueChanged += CellValueChanged;
			grid.PreviewKeyDown += GridPreviewKeyDown;
			grid.CellBeginEdit += CellBeginEdit;
		}

		/// <summary>
		/// Entries are split on ';' and each must contain a '.'. For example, "2.*;3.5" marks all
		/// of column 2 plus the cell at column 3, row 5. Adding a key that is already present makes
		/// Collection.Add throw.
		/// </summary>
		public void SetColVal(string colVal)
		{
			colNeed.Clear();
			cellNeed.Clear();
			for (int i = 0; i < colVal.Split(';').Length; i++)
			{
				if (Operators.CompareString(colVal.Split(';')[i].Split('.')[1], "*", TextCompare: false) == 0)
				{
					colNeed.Add(colVal.Split(';')[i].Split('.')[0], colVal.Split(';')[i].Split('.')[0]);
				}
				else
				{
					cellNeed.Add("", colVal.Split(';')[i]);
				}
			}
		}

		private void GridPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Map type 2 turns the virtual key into an unshifted character. Letters are then
			// recased by hand: Shift+A with Caps Lock off gives 'A', and with Caps Lock on gives
			// 'a'.
			preKey = MapVirtualKey((int)e.KeyCode, 2);
			if (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z)
			{
				if (Control.IsKeyLocked(Keys.Capital))
				{
					preKey = (e.Shift ? (e.KeyCode - Keys.A + 'a') : e.KeyValue);
				}
				else if (e.Shift)
				{
					preKey = e.KeyValue;
				}
				else
				{
					preKey = e.KeyCode - Keys.A + 'a';
				}
			}
		}

		private void CellEnter(object sender, DataGridViewCellEventArgs e)
		{
			// preKey is cleared before the checks below, so entering a cell always seeds Text with
			// the cell's current value.
			preKey = 0;
			if (colNeed.Contains(Conversions.ToString(e.ColumnIndex)) || cellNeed.Contains(Conversions.ToString(e.ColumnIndex) + "." + Conversions.ToString(e.RowIndex)))
			{
				curRow = e.RowIndex;
				curCol = e.ColumnIndex;
				// The cell rectangle is offset by the grid's Left and Top, so the box must share
				// the grid's parent container to line up with the cell.
				Rectangle cellDisplayRectangle = grid.GetCellDisplayRectangle(grid.CurrentCell.ColumnIndex, grid.CurrentRow.Index, cutOverflow: false);
				Left = cellDisplayRectangle.Left + grid.Left;
				Width = cellDisplayRectangle.Width;
				Top = cellDisplayRectangle.Top + grid.Top;
				Height = cellDisplayRectangle.Height;
				oldCellVal = Conversions.ToString(grid.CurrentCell.Value);
				Items.Clear();
				if (this.SetItemsVal != null)
				{
					this.SetItemsVal(curRow, curCol);
				}
				if (preKey == 0)
				{
					Text = Conversions.ToString(grid.CurrentCell.Value);
				}
				else
				{
					Text = Conversions.ToString(Strings.Chr(preKey));
					if (Operators.CompareString(Text, "", TextCompare: false) == 0)
					{
						Text = Conversions.ToString(grid.CurrentCell.Value);
					}
				}
				Show();
				Focus();
				isKeyDown = true;
			}
		}

		private void CellLeave(object sender, DataGridViewCellEventArgs e)
		{
			Hide();
		}

		private void CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
		}

		private void CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// When typing starts an edit, preKey still holds the key just pressed, so the box
			// opens showing that character instead of the old value.
			if (colNeed.Contains(Conversions.ToString(e.ColumnIndex)) || cellNeed.Contains(Conversions.ToString(e.ColumnIndex) + "." + Conversions.ToString(e.RowIndex)))
			{
				curRow = e.RowIndex;
				curCol = e.ColumnIndex;
				Rectangle cellDisplayRectangle = grid.GetCellDisplayRectangle(grid.CurrentCell.ColumnIndex, grid.CurrentRow.Index, cutOverflow: false);
				Left = cellDisplayRectangle.Left + grid.Left;
				Width = cellDisplayRectangle.Width;
				Top = cellDisplayRectangle.Top + grid.Top;
				Height = cellDisplayRectangle.Height;
				oldCellVal = Conversions.ToString(grid.CurrentCell.Value);
				Items.Clear();
				if (this.SetItemsVal != null)
				{
					this.SetItemsVal(curRow, curCol);
				}
				if (preKey == 0)
				{
					Text = Conversions.ToString(grid.CurrentCell.Value);
				}
				else
				{
					Text = Conversions.ToString(Strings.Chr(preKey));
					if (Operators.CompareString(Text, "", TextCompare: false) == 0)
					{
						Text = Conversions.ToString(grid.CurrentCell.Value);
					}
				}
				// The grid's own editor is cancelled, so the typing goes into the combo box
				// instead.
				e.Cancel = true;
				Show();
				Focus();
				isKeyDown = true;
			}
		}

		private void WGridComboBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (Visible)
			{
				// Escape puts back the value saved on entry, then returns focus to the grid, which
				// runs validation and writes that value back.
				if (e.KeyCode == Keys.Escape)
				{
					Text = oldCellVal;
					grid.Focus();
				}
				else if (e.KeyCode == Keys.Return)
				{
					// After a rejected value, the first Enter only re-arms this flag and keeps
					// focus in the box. The next Enter leaves it.
					if (isKeyDown)
					{
						grid.Focus();
					}
					else
					{
						isKeyDown = true;
					}
				}
			}
		}

		private void WGridComboBox_Validated(object sender, EventArgs e)
		{
			// The cell is chosen by curRow and curCol, which were captured when the box was
			// opened.
			grid.Rows[curRow].Cells[curCol].Value = Text;
			Hide();
		}

		private void WGridComboBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.CheckVal != null)
			{
				bool cancel = e.Cancel;
				this.CheckVal(curRow, curCol, Text, ref cancel);
				e.Cancel = cancel;
			}
			// A cancelled validation keeps focus in the box and clears isKeyDown for the Enter
			// handling above.
			if (e.Cancel)
			{
				isKeyDown = false;
			}
		}

		public WGridComboBox()
		{
			PreviewKeyDown += WGridComboBox_PreviewKeyDown;
			Validated += WGridComboBox_Validated;
			Validating += WGridComboBox_Validating;
			colNeed = new Collection();
			cellNeed = new Collection();
			preKey = 0;
			// The box stays hidden until a marked cell is entered.
			Hide();
		}
	}
}
