/*
 * Lists the optional fields read from the connection in a grid, lets the user tick them with
 * All/None, and on Delete removes each ticked field from every table in the optional-field table
 * dictionary, from each module's setup tables and, when the checkbox is ticked, from the
 * CSOPTFH/CSOPTFD definitions. Each field is deleted in its own transaction on the shared
 * connection. A progress meter held in _meter is opened before the delete loop and polled for
 * cancellation between tables and between fields. DeleteOptFieldFromTable adds to _numRecsDeleted,
 * which btnDelete_Click resets before each field and sums after it. The grid is reloaded when the
 * run ends.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using LansaTra.DBToolsLib;

namespace LansaTra
{
	public partial class DeleteOptionalFieldsDlg : Form
	{
		SqlConnection _conn;
		Company _company;
		OptFldDescriptor _optFldDescriptor;
		/// <summary>
		/// Rebuilt by every ShowOptionalFields call.
		/// </summary>
		Dictionary<string, OptFld> _optflds;
		/// <summary>
		/// Filled in btnDelete_Click just before the delete loop; DeleteOptionalField iterates it,
		/// so it must be set first.
		/// </summary>
		Dictionary<string, OptFldTable> _optFldTables;
		/// <summary>
		/// Null outside a delete run; DeleteOptionalField reads _meter.IsCancelled directly, so
		/// MeterOpen must run before it.
		/// </summary>
		Meter _meter;
		/// <summary>
		/// Per-field deleted row count: reset to 0 before each DeleteOptionalField call and
		/// incremented by DeleteOptFieldFromTable.
		/// </summary>
		int _numRecsDeleted;

		public DeleteOptionalFieldsDlg(SqlConnection conn, Company company)
		{
			if (conn == null)
			{
				throw new ArgumentNullException("conn");
			}
			if (company == null)
			{
				throw new ArgumentNullException("company");
			}

			_conn = conn;
			_company = company;
			// Loaded once per dialog; supplies both the table dictionary and the module setup
			// tables.
			_optFldDescriptor = OptFldDescriptor.LoadDescriptor();

			InitializeComponent();

			// Taken after InitializeComponent so the dialog can't shrink below its designed size.
			MinimumSize = Size;

			// Autogenerate Columns
			dgvOptFlds.AutoGenerateColumns = false;

			ShowOptionalFields();
		}

		#region Show Optional Fields
		/// <summary>
		/// Every row starts unticked with a bool value, which the (bool) casts in btnDelete_Click
		/// rely on.
		/// </summary>
		private void ShowOptionalFields()
		{
			_optflds = OptFld.GetOptFlds(_conn);

			dgvOptFlds.Rows.Clear();
			foreach (var optFld in _optflds.Values)
			{
				int r = dgvOptFlds.Rows.Add();
				dgvOptFlds.Rows[r].Cells["selected"].Value = false;
				dgvOptFlds.Rows[r].Cells["name"].Value = optFld.name;
				dgvOptFlds.Rows[r].Cells["description"].Value = optFld.description;
			}
		}
		#endregion

		#region All/None
		private void dgvOptFlds_setSelected(bool bChecked)
		{
			// Moving the current cell away ends any edit in progress, so the current checkbox also
			// shows the new value; it is restored afterwards.
			DataGridViewCell currentCell = dgvOptFlds.CurrentCell;
			if (currentCell != null)
			{
				dgvOptFlds.CurrentCell = null;
			}

			foreach (DataGridViewRow r in dgvOptFlds.Rows)
			{
				r.Cells["selected"].Value = bChecked;
			}

			if (currentCell != null)
			{
				dgvOptFlds.CurrentCell = currentCell;
			}
		}
		#endregion

		#region Labels (Click and MouseEnter/Mouse Leave)
		private void lblAll_Click(object sender, EventArgs e)
		{
			dgvOptFlds_setSelected(true);
		}

		private void lblAll_MouseEnter(object sender, EventArgs e)
		{
			Label l = (Label)sender;
			// Underlines the label on hover; MouseLeave rebuilds the font without a style,
			// returning it to regular.
			l.Font = new Font(l.Font.Name, l.Font.SizeInPoints, FontStyle.Underline);
		}

		private void lblAll_MouseLeave(object sender, EventArgs e)
		{
			Label l = (Label)sender;
			l.Font = new Font(l.Font.Name, l.Font.SizeInPoints);
		}

		private void lblNone_Click(object sender, EventArgs e)
		{
			dgvOptFlds_setSelected(false);
		}

		private void lblNone_MouseEnter(object sender, EventArgs e)
		{
			Label l = (Label)sender;
			l.Font = new Font(l.Font.Name, l.Font.SizeInPoints, FontStyle.Underline);
		}

		private void lblNone_MouseLeave(object sender, EventArgs e)
		{
			Label l = (Label)sender;
			l.Font = new Font(l.Font.Name, l.Font.SizeInPoints);
		}
		#endregion

		private void btnDelete_Click(object sender, EventArgs e)
		{
			// Are there any optional fields selected?
			bool isOptFldSelected = false;
			foreach (DataGridViewRow r in dgvOptFlds.Rows)
			{
				if ((bool)r.Cells["selected"].Value == true)
				{
					isOptFldSelected = true;
					break;
				}
			}
			if (!isOptFldSelected)
			{
				MessageBox.Show("You have not selected any optional fields to delete.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Confirm delete
			using (ConfirmDeleteDlg dlg = new ConfirmDeleteDlg())
			{
				if (dlg.ShowDialog() != DialogResult.OK)
				{
					return;
				}
			}

			int numRecsDeleted = 0;

			// Opened before the loop because DeleteOptionalField and its helpers use _meter.
			MeterOpen();

			// Build table dictionary
			_optFldTables = OptFldTable.GetOptFldTables(_company, _optFldDescriptor);

			// Delete the selected optional fields from the tables in the optSetup dictionary
			foreach (DataGridViewRow r in dgvOptFlds.Rows)
			{
				// Cancellation is checked between fields as well as between tables inside
				// DeleteOptionalField.
				if (_meter.IsCancelled)
				{
					break;
				}

				if ((bool)r.Cells["selected"].Value == true)
				{
					// The field's count is added only after it succeeds; on failure the loop stops
					// and that field's rolled-back rows aren't counted.
					_numRecsDeleted = 0;
					bool bSuccess = DeleteOptionalField((string)r.Cells["name"].Value);
					if (!bSuccess)
					{
						break;
					}
					numRecsDeleted += _numRecsDeleted;
				}
			}

			// Reads the cancel state before the meter is closed and cleared.
			bool bCanceled = MeterClose();

			if (!bCanceled)
			{
				// Example: 1 gives "1 record deleted.", 0 or 3 give "records".
				MessageBox.Show((numRecsDeleted == 1)
					? string.Format("{0} record deleted.", numRecsDeleted)
					: string.Format("{0} records deleted.", numRecsDeleted), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(string.Format("{0} canceled.", Text), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			ShowOptionalFields();	// Recalc counts and blank out checkboxes
		}

		#region Meter
		private void MeterOpen()
		{
			_meter = new Meter(true, false, Text);
			_meter.SetMessage(string.Empty);
			_meter.Show();
		}

		private bool MeterClose()
		{
			bool bCanceled = false;
			if (_meter != null)
			{
				bCanceled = _meter.IsCancelled;
				_meter.Close();
			}
			_meter = null;
			return bCanceled;
		}

		private void MeterSetMessage(string message)
		{
			if (_meter != null)
				_meter.SetMessage(message);
		}

		private void MeterComplete()
		{
			if (_meter != null)
				_meter.Complete();
		}

		private void MeterCancel()
		{
			if (_meter != null)
				_meter.Cancel();
		}
		#endregion

		#region Delete Optional Fields
		private bool DeleteOptionalField(string fieldName)
		{
			SqlTransaction st = null;
			try
			{
				// Each command in ExecuteCommand is bound to this transaction, so all deletes and
				// count updates for one field commit or roll back together.
				st = _conn.BeginTransaction();

				// Delete the optional field from the database
				foreach (string tableName in _optFldTables.Keys)
				{
					if (_meter.IsCancelled)
					{
						break;
					}
					DeleteOptFieldFromTable(st, _optFldTables[tableName], fieldName);
				}

				// A cancel mid-loop rolls back the tables already done for this field; true is
				// still returned and the caller's own IsCancelled check ends the run.
				if (!_meter.IsCancelled)
				{
					// Delete the optional field from the setup tables
					DeleteOptFieldFromSetup(st, fieldName);

					// Delete the definition of the optional field from CSOPTFD and CSOPTFH
					if (chkDeleteDefn.Checked)
					{
						DeleteOptFieldDefinition(st, fieldName);
					}

					MeterComplete();
					st.Commit();
					st = null; // so it doesn't try to Rollback in the finally
				}
				else
				{
					MeterCancel();
					st.Rollback();
					st = null; // so it doesn't try to Rollback in the finally
				}

				return true;
			}
			catch (Exception ex)
			{
				// The transaction is rolled back in finally; returning false stops the caller's
				// loop.
				MessageBox.Show("The following error occured:" + Environment.NewLine + Environment.NewLine +
					ex.Message + Environment.NewLine + Environment.NewLine +
					ex.StackTrace + Environment.NewLine + Environment.NewLine +
					"No records have been deleted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			finally
			{
				// Still set only when an exception occurred between BeginTransaction and
				// Commit/Rollback.
				if (st != null)
				{
					st.Rollback();
				}
			}
		}

		private void DeleteOptFieldFromTable(SqlTransaction sqlTran, OptFldTable optFldTable, string optFldName)
		{
			MeterSetMessage(string.Format("Deleting optional field {0} from table {1}...", optFldName, optFldTable.TableName));

			DCTTABLE parentTable = _company.TableDictionary(optFldTable.ParentTableName);
			DCTTABLE detailTable = _company.TableDictionary(optFldTable.TableName);

			// The table name is formatted into the SQL; the field name goes in as the @optField
			// parameter.
			string cmdSql = string.Format("DELETE FROM [{0}] WHERE [OPTFIELD]=@optField", optFldTable.TableName);
			int numRecs = ExecuteCommand(sqlTran, cmdSql, optFldName);

			// Keep the count of parent values up-to-date
			if (numRecs > 0 && !optFldTable.ParentValuesCountField.Equals("NULL", StringComparison.InvariantCultureIgnoreCase))
			{
				// :WARNING: - assumes the first key in the table dictionary is the key to the grandparent table
				string joinFields = "";
				// The join pairs fields by the same segment index in both tables; segments {0,1}
				// with fields A,B give "[T].[A]=[P].[A] and [T].[B]=[P].[B]".
				foreach (int segmentIndex in parentTable.keys[0].segments)
				{
					if (joinFields.Length > 0)
					{
						joinFields += " and ";
					}
					joinFields += string.Format("[{0}].[{1}]=[{2}].[{3}]", optFldTable.TableName, detailTable.fields[segmentIndex].fieldName, optFldTable.ParentTableName, parentTable.fields[segmentIndex].fieldName);
				}

				if (!optFldTable.ParentValuesCountField.Equals("NULL", StringComparison.InvariantCultureIgnoreCase))
				{
					// The correlated subquery recounts detail rows for every parent row, not just
					// those touched by the delete.
					cmdSql = string.Format("UPDATE [{0}] SET [{2}]=(SELECT COUNT(*) FROM [{1}] WHERE {3})", optFldTable.ParentTableName, optFldTable.TableName, optFldTable.ParentValuesCountField, joinFields);
					ExecuteCommand(sqlTran, cmdSql);
				}
			}

			_numRecsDeleted += numRecs;
		}

		private void DeleteOptFieldFromSetup(SqlTransaction sqlTran, string optFldName)
		{
			foreach (ModuleElement module in _optFldDescriptor.Modules)
			{
				// Modules with no setup entry, or whose header table doesn't exist for the
				// company, are skipped.
				if (module.OptfieldsSetup != null && _company.TableExists(module.OptfieldsSetup.HeaderName))
				{
					MeterSetMessage(string.Format("Deleting optional field {0} from {1}/{2}...", optFldName, module.OptfieldsSetup.HeaderName, module.OptfieldsSetup.DetailName));
					string cmdSql = string.Format("DELETE FROM [{0}] WHERE [OPTFIELD]=@optField", module.OptfieldsSetup.DetailName);
					ExecuteCommand(sqlTran, cmdSql, optFldName);
					// Recounts each header's VALUES from its detail rows by LOCATION, then removes
					// headers left with zero values.
					cmdSql = string.Format("update [{0}] set [VALUES] = (select COUNT(*) from [{1}] where [LOCATION] = [{0}].[LOCATION])", module.OptfieldsSetup.HeaderName, module.OptfieldsSetup.DetailName);
					ExecuteCommand(sqlTran, cmdSql);
					cmdSql = string.Format("delete from [{0}] where [VALUES] = 0", module.OptfieldsSetup.HeaderName);
					ExecuteCommand(sqlTran, cmdSql);
				}
			}
		}

		private void DeleteOptFieldDefinition(SqlTransaction sqlTran, string optFldName)
		{
			MeterSetMessage(string.Format("Deleting optional field {0} definition from Common Services...", optFldName));

			// Both definition tables are cleared inside the same transaction as the data deletes.
			string cmdSql = "DELETE FROM [CSOPTFH] WHERE [OPTFIELD]=@optField";
			ExecuteCommand(sqlTran, cmdSql, optFldName);
			cmdSql = "DELETE FROM [CSOPTFD] WHERE [OPTFIELD]=@optField";
			ExecuteCommand(sqlTran, cmdSql, optFldName);
		}

		private int ExecuteCommand(SqlTransaction sqlTran, string command, string optFldName = null)
		{
			SqlCommand cmd = sqlTran.Connection.CreateCommand();
			cmd.CommandText = command;
			// 0 removes the timeout, so large tables may run as long as needed.
			cmd.CommandTimeout = 0;
			cmd.Transaction = sqlTran;
			if (optFldName != null)
			{
				cmd.Parameters.AddWithValue("@optField", optFldName);
			}
			Console.WriteLine(cmd.CommandText);
			// Returns rows affected, which DeleteOptFieldFromTable uses for its count.
			return cmd.ExecuteNonQuery();
		}
		#endregion
	}
}
