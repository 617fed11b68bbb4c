/*
 * Checks WGridComboBox on a real shown form. The constructor builds a 3x3 grid placed at (20, 30),
 * lists column 1 in every row plus cell (2, 0), fills the list with one "row.col" item, and
 * records each CheckVal call while answering with reject. Enter moves the grid's current cell and
 * Key raises a key on the grid or the box. Both helpers pump messages with DoEvents so the box's
 * handlers have run before each assertion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using Xunit;

namespace WGridComboBox.Tests
{
	// Each test plays the host: a shown form with a grid and the box, keys raised as the grid or
	// the box would get them.
	public class WGridComboBoxTests : IDisposable
	{
		private Form form = new Form();
		private DataGridView grid = new DataGridView();
		private WGridComboBox box = new WGridComboBox();
		private List<string> asked = new List<string>();
		/// <summary>
		/// Handed back as cancel from CheckVal; a test sets it before pressing Return to have the
		/// value refused.
		/// </summary>
		private bool reject;

		public WGridComboBoxTests()
		{
			grid.SetBounds(20, 30, 400, 200);
			grid.AllowUserToAddRows = false;
			for (int i = 0; i <= 2; i++)
			{
				grid.Columns.Add("c" + Conversions.ToString(i), "C" + Conversions.ToString(i));
			}
			for (int i = 0; i <= 2; i++)
			{
				grid.Rows.Add("a" + Conversions.ToString(i), "b" + Conversions.ToString(i), "c" + Conversions.ToString(i));
			}
			form.Controls.Add(box);
			form.Controls.Add(grid);
			box.SetGrid(ref grid);
			box.SetColVal("1.*;2.0");
			box.SetItemsVal += (int row, int col) => box.Items.Add(Conversions.ToString(row) + "." + Conversions.ToString(col));
			box.CheckVal += (int row, int col, string strVal, ref bool cancel) =>
			{
				asked.Add(Conversions.ToString(row) + "," + Conversions.ToString(col) + "," + strVal);
				cancel = reject;
			};
			form.Show();
			grid.Focus();
			Application.DoEvents();
		}

		public void Dispose()
		{
			form.Dispose();
		}

		private void Enter(int col, int row)
		{
			grid.CurrentCell = grid.Rows[row].Cells[col];
			Application.DoEvents();
		}

		private void Key(Control target, Keys keys)
		{
			// OnPreviewKeyDown is protected, so it is reached through reflection; it raises
			// PreviewKeyDown on the target without real keyboard input.
			typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { new PreviewKeyDownEventArgs(keys) });
			Application.DoEvents();
		}

		private object Cell(int col, int row)
		{
			return grid.Rows[row].Cells[col].Value;
		}

		[Fact]
		public void ListedCellsShowTheBoxOverThemAndOthersHideIt()
		{
			Enter(1, 2);
			Rectangle rect = grid.GetCellDisplayRectangle(1, 2, false);
			Assert.True(box.Visible);
			// The box and grid are both children of the form, so the expected location is the cell
			// rectangle shifted by the grid's own (20, 30) offset.
			Assert.Equal(new Point(rect.Left + 20, rect.Top + 30), box.Location);
			Assert.Equal("b2", box.Text);
			Assert.Equal(new object[] { "2.1" }, box.Items.Cast<object>());
			Enter(2, 0);
			Assert.True(box.Visible);
			Assert.Equal("c0", box.Text);
			Assert.Equal(new object[] { "0.2" }, box.Items.Cast<object>());
			// Column 2 is listed only for row 0, so row 1 of it hides the box.
			Enter(2, 1);
			Assert.False(box.Visible);
		}

		[Fact]
		public void SetColValReplacesTheCellsAndRefusesAnEntryWithoutDot()
		{
			box.SetColVal("0.1");
			Enter(1, 2);
			Assert.False(box.Visible);
			Enter(0, 1);
			Assert.True(box.Visible);
			// An entry with no dot is expected to throw IndexOutOfRangeException.
			Assert.Throws<IndexOutOfRangeException>(() => box.SetColVal("1"));
		}

		[Fact]
		public void EnterAsksCheckValAndWritesTheCell()
		{
			Enter(1, 1);
			box.Text = "new";
			Key(box, Keys.Return);
			Assert.Equal(new string[] { "1,1,new" }, asked);
			Assert.Equal("new", Cell(1, 1));
			Assert.False(box.Visible);
		}

		[Fact]
		public void CancelledValueKeepsTheBoxAndTheNextEnterOnlyReArms()
		{
			reject = true;
			Enter(1, 1);
			box.Text = "new";
			Key(box, Keys.Return);
			Assert.True(box.Visible);
			Assert.True(box.Focused);
			Assert.Equal("b1", Cell(1, 1));
			reject = false;
			// After a refusal this Return only re-arms the box: the cell still holds b1 and the
			// box stays shown. The following Return writes "new" and hides the box.
			Key(box, Keys.Return);
			Assert.True(box.Visible);
			Assert.Equal("b1", Cell(1, 1));
			Key(box, Keys.Return);
			Assert.False(box.Visible);
			Assert.Equal("new", Cell(1, 1));
		}

		[Fact]
		public void EscapePutsBackTheOldText()
		{
			Enter(1, 1);
			box.Text = "new";
			Key(box, Keys.Escape);
			Assert.Equal("b1", Cell(1, 1));
			Assert.False(box.Visible);
		}

		[Fact]
		public void TypingOnAListedCellOpensTheBoxWithTheKey()
		{
			Enter(1, 1);
			// Return accepts the unchanged b1 and hides the box, so the next key reaches the grid.
			Key(box, Keys.Return);
			Key(grid, Keys.K);
			// The expected result is that starting an edit on a listed cell opens the box holding
			// the typed key, lower-case unless Shift is held, and leaves the grid out of edit
			// mode.
			grid.BeginEdit(false);
			Application.DoEvents();
			Assert.True(box.Visible);
			Assert.Equal("k", box.Text);
			Assert.False(grid.IsCurrentCellInEditMode);
			Key(box, Keys.Escape);
			Key(grid, Keys.K | Keys.Shift);
			grid.BeginEdit(false);
			Application.DoEvents();
			Assert.Equal("K", box.Text);
		}
	}
}
