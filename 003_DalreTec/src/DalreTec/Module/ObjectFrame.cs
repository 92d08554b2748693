/*
 * Lists the attachments of one record, both stored files and hyperlinks, in a single-column tree
 * grid, and adds, opens, edits, renames, downloads, drags out and deletes them. LoadData sets the
 * record's module id and index id, queries the attachments table and adds one AttachmentData node
 * per row. Every later query, insert and drop check depends on those two ids. A stored file lives
 * under SettingsFile.ObjectPath, named by its row id plus its original extension. A hyperlink row
 * (group_no 1) keeps its address in the link column, with "&" replaced by AmpCode. Editing,
 * renaming and deleting return silently unless the focused entry was created by the current user
 * or that user's admin level is not None.
 */
using Zentevik.Connector;
using Zentevik.Controls;
using DalreTec.Base;
using static DalreTec.Base.Dialogs;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace DalreTec.Module
{
    public partial class ObjectFrame : BaseFrame
    {

        // Ersatz für das & (ampersand) in Hyperlinks, da DevExpress den ampersand als Steuerzeichen nutzt
        private const string AmpCode = "___AMP___";

        // properties
        private bool _singleMode;
        /// <summary>
        /// Written as parent_type on attachment rows and used in every WHERE clause that selects
        /// this record's attachments.
        /// </summary>
        private int _moduleId;
        /// <summary>
        /// Written as parent_id. An empty string means no record is loaded: LoadData stops after
        /// clearing the grid, and ObjectGridAcceptFiles refuses drops.
        /// </summary>
        private string _indexId;

        // sub-components
        private readonly AcContextMenu ObjectMenu;
        private readonly AcMenuItem ShowItem;
        private readonly AcMenuItem EditItem;
        private readonly AcMenuItem AddFileItem;
        private readonly AcMenuItem AddLinkItem;
        private readonly AcMenuItem DownloadItem;
        private readonly AcMenuItem RenameItem;
        private readonly AcMenuItem DeleteItem;

        // private dialogs
        private HyperlinkDialog _hyperLinkDialog;

        public ObjectFrame()
        {
            // Starts as empty rather than null, so the == "" checks in LoadData and
            // ObjectGridAcceptFiles treat a frame that has not been loaded as having no record.
            _indexId = "";

            ObjectMenu = new AcContextMenu();
            ShowItem = new AcMenuItem { Text = Res.Term.Show };
            EditItem = new AcMenuItem { Text = Res.Command.Edit2 };
            AddFileItem = new AcMenuItem { Text = Res.Command.AddFile };
            AddLinkItem = new AcMenuItem { Text = Res.Command.AddHyperlink };
            DownloadItem = new AcMenuItem { Text = Res.Command.Download };
            RenameItem = new AcMenuItem { Text = Res.Command.Rename };
            DeleteItem = new AcMenuItem { Text = Res.Command.Delete };

            // ObjectGrid does not exist until BuildControls creates it, so this call must come
            // before any of the grid setup below.
            BuildControls();

            ObjectMenu.Items.AddRange(new ToolStripItem[] {
                ShowItem,
                EditItem,
                new AcMenuSeparator(),
                AddFileItem,
                AddLinkItem,
                DownloadItem,
                RenameItem,
                DeleteItem
            });

            ObjectGrid.ContextMenuStrip = ObjectMenu;
            ObjectGrid.Options |= TreeGridOptions.None;
            // The grid has only this one read-only column. GetValueHandler fills it with FileName
            // without looking at the column index.
            ObjectGrid.AddColumn("", 360, DX_DisplayFormat.dfText, AcControlOptions.coReadOnly);
            ObjectGrid.AutoSizeColumn = 0;

            ObjectGrid.DoubleClick += (_, _) => { OpenAttachment(); };
            ObjectGrid.OnGetValue += GetValueHandler;
            ObjectGrid.OnGetImageIndex += (TreeGrid _, TreeGridNode node, int column, ref int imageIndex) =>
            {
                // Hyperlinks (GroupNo not 0) get image 1 and files get image 0. Any other column,
                // or a node whose data is not AttachmentData, gets -1.
                imageIndex = column switch
                {
                    0 when node.GetData() is AttachmentData data => data.GroupNo != 0 ? 1 : 0,
                    _ => -1,
                };
            };
            ObjectGrid.OnCreateDataObject += ObjectGridCreateDataObject;
            ObjectGrid.OnAcceptFiles += ObjectGridAcceptFiles;
            ObjectGrid.OnDropFiles += ObjectGridDropFiles;
            ObjectMenu.Opening += (_, _) => { ObjectMenuPopup(); };
            AddFileItem.Click += (_, _) => { AddFileClick(); };
            ShowItem.Click += (_, _) => { OpenAttachment(); };
            EditItem.Click += (_, _) => { EditClick(); };
            DownloadItem.Click += (_, _) => { DownloadClick(); };
            RenameItem.Click += (_, _) => { RenameItemClick(); };
            DeleteItem.Click += (_, _) => { DeleteClick(); };
            AddLinkItem.Click += (_, _) => { AddLinkItemClick(); };
        }

        /// <summary>
        /// Returns null when no node is focused or the focused node holds something other than
        /// AttachmentData. Every action handler checks for this null first.
        /// </summary>
        public AttachmentData Data => ObjectGrid.FocusedNode?.GetData() as AttachmentData;

        private static void GetValueHandler(TreeGrid sender, int column, object nodeData, ref object value)
        {
            if (nodeData is AttachmentData data)
            {
                value = data.FileName;
            }
        }

        /// <summary>
        /// The setter goes through SetSingleMode, which also sets the enabled state of the editing
        /// menu items.
        /// </summary>
        public bool SingleMode
        {
            get
            {
                return _singleMode;
            }

            set
            {
                SetSingleMode(value);
            }
        }

        /// <summary>
        /// Does nothing at all when Connector is null, so the previous ids and grid contents stay
        /// in place. Otherwise it stores the ids and clears the grid before querying, so an empty
        /// index id leaves the grid empty. Rows come back sorted by name and each becomes a
        /// top-level node.
        /// </summary>
        public void LoadData(int moduleId, string indexId)
        {
            if (Connector is not null)
            {
                _moduleId = moduleId;
                _indexId = indexId;
                ObjectGrid.Clear();

                if (_indexId == "")
                {
                    return;
                }

                DataTable table = Connector.OpenQuery(
                        "SELECT attachments.* FROM attachments WHERE " +
                        "(parent_id = " + Connector.VarToSql(_indexId) + ") AND " +
                        "(parent_type = " + Connector.VarToSql(_moduleId) + ") " +
                        "ORDER BY name;");

                // BeginUpdate is paired with EndUpdate in the finally block, so the grid resumes
                // painting even if converting a row throws.
                ObjectGrid.BeginUpdate();

                try
                {
                    foreach (DataRow row in table.Rows)
                    {
                        InsertNode(Convert.ToUInt32(row["id"]), Convert.ToString(row["name"]) ?? "",
                            Convert.ToString(row["created_by"]) ?? "", Convert.ToInt32(row["group_no"]),
                            Convert.ToString(row["link"]) ?? "");
                    }

                    return;
                }
                finally
                {
                    ObjectGrid.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Every node is added at top level (parent null), which keeps the tree flat.
        /// </summary>
        private TreeGridNode InsertNode(uint id, string name, string userName, int groupNo, string hyperlink)
        {
            var data = new AttachmentData
            {
                Id = id,
                FileName = name,
                UserName = userName,
                GroupNo = groupNo,
                Hyperlink = hyperlink,
            };

            return ObjectGrid.AddChild(null, data);
        }

        /// <summary>
        /// The id is appended directly to objectPath with no separator added. For example,
        /// objectPath "objs\", id 42 and file "report.pdf" give "objs\42.pdf". Only the extension
        /// of the original name is kept.
        /// </summary>
        private string GetObjectPath(uint objectId, string objectPath, string fileName)
        {
            return (objectPath + objectId.ToString()) + Path.GetExtension(fileName);
        }

        /// <summary>
        /// extraCriteria is concatenated straight after the parent condition, so callers pass it
        /// starting with " AND ". A null count becomes 0.
        /// </summary>
        private int CountAttachments(string extraCriteria)
        {
            object count = Connector.GetCount("*", "attachments", "(parent_type = " + Connector.VarToSql(_moduleId) + ") AND (parent_id = " + Connector.VarToSql(_indexId) + ")" + extraCriteria);
            return Convert.ToInt32(count ?? 0);
        }

        /// <summary>
        /// Only the name part of fileName is stored. The full path is used only as the copy source.
        /// </summary>
        private void AddFile(string fileName)
        {
            if (Connector is null)
            {
                return;
            }

            if (fileName == "")
            {
                return;
            }

            string file = Path.GetFileName(fileName);

            // The duplicate check and the delete below match on name for this record without
            // filtering group_no. A hyperlink with the same name therefore also counts and is
            // removed when the user confirms.
            if (CountAttachments(" AND (name = " + Connector.VarToSql(file) + ")") > 0)
            {
                if (Dialogs.DX_ShowExclamation(string.Format(Res.Message.FileAlreadyExistsOverwrite, file)) != DialogResult.Yes)
                {
                    return;
                }

                Connector.DoDeleteSql("attachments", new[]
                {
                    "parent_type",
                    "parent_id",
                    "name"
                }, new object[]
                {
                    _moduleId,
                    _indexId,
                    file
                });
            }

            // The row is inserted before the file is copied because the new row id is what names
            // the stored copy.
            Connector.DoInsert("attachments", new[]
            {
                "parent_id",
                "parent_type",
                "created_by",
                "created_at",
                "group_no",
                "name"
            }, new object[]
            {
                _indexId,
                _moduleId,
                Connector.UserName,
                DateTime.Now,
                0,
                file
            });

            // Reads the auto-increment value right after DoInsert; this value becomes both the
            // disk file name and the node's Id.
            uint indexId = (uint)Connector.GetLastAutoIncValue();
            string path = GetObjectPath(indexId, SettingsFile.ObjectPath, file);
            // Overwrites any existing stored file that already has this id and extension.
            File.Copy(fileName, path, true);
            InsertNode(indexId, file, Connector.UserName, 0, "");
        }

        /// <summary>
        /// Returns true when the attachment folder already exists. Otherwise it creates the folder
        /// only if NetworkPath is set and exists. A failed creation is swallowed and ends in the
        /// same error message as a missing network path. A null SettingsFile returns false without
        /// any message.
        /// </summary>
        private bool EnsureObjectPath()
        {
            if (SettingsFile is null)
            {
                return false;
            }

            if (Directory.Exists(SettingsFile.ObjectPath))
            {
                return true;
            }

            try
            {
                if ((SettingsFile.NetworkPath ?? "") != "" && Directory.Exists(SettingsFile.NetworkPath))
                {
                    Directory.CreateDirectory(SettingsFile.ObjectPath);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            Dialogs.DX_ShowError(string.Format(Res.Message.TheFolderForAttachmentsDoes, SettingsFile.ObjectPath));
            return false;
        }

        /// <summary>
        /// Makes sure the attachment folder exists, or can be created, before offering the file
        /// dialog.
        /// </summary>
        private void AddFileClick()
        {
            if (!EnsureObjectPath())
            {
                return;
            }

            using OpenFileDialog dlg = new();

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                AddFile(dlg.FileName);
            }
        }

        private void ObjectGridAcceptFiles(TreeGrid sender, List<string> files, ref bool accept)
        {
            // Unlike AddFileClick, a drop never creates a missing folder; it is refused instead. A
            // frame in single mode or without a loaded record also refuses drops.
            accept = Connector is not null && SettingsFile is not null
                && _indexId != "" && !_singleMode
                && Directory.Exists(SettingsFile.ObjectPath);

            // accept file drops outside Windows explorer like
            // Outlook attachments too
            for (int i = 0; accept && i < files.Count; i++)
            {
                // The loop stops at the first rejected entry. A rooted path must point to an
                // existing file, while a name that is not rooted is let through.
                accept = !Path.IsPathRooted(files[i]) || File.Exists(files[i]);
            }
        }

        private void ObjectGridDropFiles(TreeGrid sender, List<string> files)
        {
            foreach (string file in files)
            {
                // AddFile appends a node for each file, but the reload below replaces all of them
                // with the database's name-sorted list.
                AddFile(file);
            }

            LoadData(_moduleId, _indexId);
        }

        /// <summary>
        /// The group_no = 1 condition limits the match to hyperlinks, so a file with the same name
        /// never blocks or receives a link update. This text serves both as the uniqueness check
        /// and as the WHERE clause in EditClick.
        /// </summary>
        private string LinkNameCriteria(string name)
        {
            return "(parent_type = " + Connector.VarToSql(_moduleId) + ") AND " +
                "(parent_id = " + Connector.VarToSql(_indexId) + ") AND " +
                "(group_no = 1) AND " +
                "(name = " + Connector.VarToSql(name) + ")";
        }

        private void AddLinkItemClick()
        {
            if (Connector is null)
            {
                return;
            }

            // The dialog is created on first use and then reused by both adding and editing.
            _hyperLinkDialog ??= new HyperlinkDialog();

            if (!_hyperLinkDialog.Execute())
            {
                return;
            }

            string name = _hyperLinkDialog.NameBox.Text;

            // Link names must be unique among this record's hyperlinks; a clash shows an error and
            // nothing is inserted.
            if (Convert.ToInt32(Connector.GetCount("*", "attachments", LinkNameCriteria(name)) ?? 0) > 0)
            {
                Dialogs.DX_ShowError(string.Format(Res.Message.HyperlinkAlreadyExistsPleaseChoose, name));
                return;
            }

            Connector.DoInsert("attachments", new[]
            {
                "parent_id",
                "parent_type",
                "created_by",
                "created_at",
                "group_no",
                "name",
                "link"
            }, new object[]
            {
                _indexId,
                _moduleId,
                Connector.UserName,
                DateTime.Now,
                1,
                name,
                EncodeUrl(_hyperLinkDialog.AddressBox.Text)
            });

            uint indexId = (uint)Connector.GetLastAutoIncValue();
            // The node gets the plain address, while nodes from LoadData hold the encoded column
            // value. DecodeUrl in OpenAttachment turns both into the plain address.
            InsertNode(indexId, name, Connector.UserName, 1, _hyperLinkDialog.AddressBox.Text);
        }

        /// <summary>
        /// Reverses EncodeUrl: every AmpCode occurrence becomes "&amp;" again.
        /// </summary>
        private static string DecodeUrl(string url)
        {
            return url.Replace(AmpCode, "&");
        }

        /// <summary>
        /// For example, "a?x=1&amp;y=2" is stored as "a?x=1___AMP___y=2".
        /// </summary>
        private static string EncodeUrl(string url)
        {
            return url.Replace("&", AmpCode);
        }

        private void DeleteClick()
        {
            if (Connector is null)
            {
                return;
            }

            AttachmentData data = Data;

            if (data == null)
            {
                return;
            }

            if (data.UserName != Connector.UserName && Connector.GetAdminLevel(Connector.UserName) == AdminLevel.None)
            {
                return;
            }

            if (Dialogs.DX_ShowExclamation(Res.Term.DeleteEntry) != DialogResult.Yes)
            {
                return;
            }

            // The stored path is worked out before the row is deleted, and only for files;
            // hyperlinks have nothing on disk.
            string path = null;

            if (data.GroupNo == 0)
            {
                path = GetObjectPath(data.Id, SettingsFile.ObjectPath, data.FileName);
            }

            try
            {
                // The row and the grid node are removed inside the try block. If either step
                // throws, a message is shown and the file on disk is kept.
                Connector.DoDeleteSql("attachments", new[]
                {
                    "id"
                }, new object[]
                {
                    data.Id
                });

                ObjectGrid.DeleteNode(ObjectGrid.FocusedNode);
            }
            catch (Exception)
            {
                MessageBox.Show(Res.Message.TheEntryCouldNotBe, "DalreTec", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // The disk copy is removed only after the database delete succeeded, and only if the
            // file still exists.
            if (path is not null)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        private void DownloadClick()
        {
            AttachmentData data = Data;

            if (data == null || SettingsFile is null)
            {
                return;
            }

            using SaveFileDialog dlg = new() { FileName = data.FileName };

            if (dlg.ShowDialog() != DialogResult.OK || dlg.FileName == "")
            {
                return;
            }

            // Copies the stored id-named file to the chosen target, overwriting it. The dialog
            // suggests the attachment's original name.
            File.Copy(GetObjectPath(data.Id, SettingsFile.ObjectPath, data.FileName), dlg.FileName, true);
        }

        // Ziehen eines Anhangs aus der Liste heraus (z. B. in den Windows-Explorer)
        private void ObjectGridCreateDataObject(TreeGrid sender, out IDataObject dataObject)
        {
            // Leaving dataObject null means no drag starts. This happens for hyperlinks, for a
            // missing settings object and for a stored file that does not exist.
            dataObject = null;

            AttachmentData data = Data;

            if (data == null || data.GroupNo != 0 || SettingsFile is null)
            {
                return;
            }

            string sourcePath = GetObjectPath(data.Id, SettingsFile.ObjectPath, data.FileName);

            if (!File.Exists(sourcePath))
            {
                return;
            }

            try
            {
                // Copy the object under its original name into a dedicated temp folder for the drop target.
                string dragDir = Path.Combine(Path.GetTempPath(), "DalreTec", "drag", data.Id.ToString());
                // A separate folder for each id keeps two attachments with the same original name
                // from overwriting each other's drag copy.
                Directory.CreateDirectory(dragDir);
                string dropPath = Path.Combine(dragDir, Path.GetFileName(data.FileName));
                File.Copy(sourcePath, dropPath, true);

                dataObject = new DataObject(DataFormats.FileDrop, new[] { dropPath });
            }
            catch (Exception)
            {
                // Any I/O failure while preparing the copy cancels the drag instead of raising an
                // error.
                dataObject = null;
            }
        }

        /// <summary>
        /// Both branches first apply the creator-or-admin check.
        /// </summary>
        private void EditClick()
        {
            if (Connector is null)
            {
                return;
            }

            AttachmentData data = Data;

            if (data == null)
            {
                return;
            }

            if (data.UserName != Connector.UserName && Connector.GetAdminLevel(Connector.UserName) == AdminLevel.None)
            {
                return;
            }

            if (data.GroupNo == 0)
            {
                if (SettingsFile is null || !Directory.Exists(SettingsFile.ObjectPath))
                {
                    return;
                }

                // Opens the stored id-named file itself, unlike OpenAttachment, which opens a
                // temporary copy.
                OpenFile(GetObjectPath(data.Id, SettingsFile.ObjectPath, data.FileName));
            }
            else
            {
                _hyperLinkDialog ??= new HyperlinkDialog();

                if (!_hyperLinkDialog.Execute(data.FileName, data.Hyperlink))
                {
                    return;
                }

                string name = _hyperLinkDialog.NameBox.Text;

                // The uniqueness check runs only when the name changed, so saving a link under its
                // current name is not rejected as a duplicate.
                if (data.FileName != name)
                {
                    if (Convert.ToInt32(Connector.GetCount("*", "attachments", LinkNameCriteria(name)) ?? 0) > 0)
                    {
                        Dialogs.DX_ShowError(string.Format(Res.Message.HyperlinkAlreadyExistsPleaseChoose, name));
                        return;
                    }
                }

                // The row is found by the link's old name through LinkNameCriteria, not by its id.
                Connector.DoUpdate("attachments", new[]
                {
                    "name",
                    "link"
                }, new object[]
                {
                    name,
                    EncodeUrl(_hyperLinkDialog.AddressBox.Text)
                }, LinkNameCriteria(data.FileName), false);

                // The node data is updated in place and the node is repainted; nothing is reloaded
                // from the database.
                data.FileName = name;
                data.Hyperlink = _hyperLinkDialog.AddressBox.Text;
                ObjectGrid.InvalidateNode(ObjectGrid.FocusedNode);
            }
        }

        private void RenameItemClick()
        {
            if (Connector is null)
            {
                return;
            }

            AttachmentData data = Data;

            if (data == null)
            {
                return;
            }

            if (data.UserName != Connector.UserName && Connector.GetAdminLevel(Connector.UserName) == AdminLevel.None)
            {
                return;
            }

            // InputBox returns an empty string when cancelled, so the check below treats cancel
            // and an empty name the same way.
            string name = Interaction.InputBox("Geben Sie einen neuen Namen ein", "DalreTec", data.FileName);

            if (name == data.FileName || name == "")
            {
                return;
            }

            // The stored file name depends only on the id and the extension. It moves only when
            // the extension changes; for example, 42.pdf renamed to "a.docx" becomes 42.docx.
            if (data.GroupNo == 0 && SettingsFile is not null)
            {
                string oldPath = GetObjectPath(data.Id, SettingsFile.ObjectPath, data.FileName);
                string newPath = GetObjectPath(data.Id, SettingsFile.ObjectPath, name);

                if (oldPath != newPath && File.Exists(oldPath))
                {
                    File.Move(oldPath, newPath);
                }
            }

            // The row is updated by id. This also works for hyperlinks, although the menu enables
            // Rename only for files.
            Connector.DoUpdate("attachments", new[]
            {
                "name"
            }, new object[]
            {
                name
            }, "id = " + Connector.VarToSql(data.Id), false);

            data.FileName = name;
            ObjectGrid.InvalidateNode(ObjectGrid.FocusedNode);
        }

        // open attachment in the default-application of the OS using its shell integration
        private void OpenAttachment()
        {
            AttachmentData data = Data;

            if (data == null)
            {
                return;
            }

            try
            {
                if (data.GroupNo == 0)
                {
                    if (SettingsFile is null || !Directory.Exists(SettingsFile.ObjectPath))
                    {
                        return;
                    }

                    string objectFile = GetObjectPath(data.Id, SettingsFile.ObjectPath, data.FileName);
                    // The file is copied under its original name into the temp folder, so the
                    // opening application sees the real name and cannot change the stored copy. An
                    // earlier temp copy with the same name is overwritten.
                    string copiedFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(data.FileName));
                    File.Copy(objectFile, copiedFile, true);
                    OpenFile(copiedFile);
                }
                else
                {
                    OpenFile(DecodeUrl(data.Hyperlink));
                }
            }
            catch (Exception)
            {
                // Any failure while copying or opening shows the same generic error.
                Dialogs.DX_ShowError(Res.Message.YouTriedToOpenAn);
            }
        }

        /// <summary>
        /// An empty path is ignored. Anything else is handed to Shell.Open, which launches files
        /// and hyperlinks alike.
        /// </summary>
        private static void OpenFile(string path)
        {
            if (path == "")
            {
                return;
            }

            Shell.Open(path);
        }

        /// <summary>
        /// Recomputes every item's enabled state each time the menu opens, so the values set by
        /// SetSingleMode last only until the next opening. pathAvailable tests NetworkPath, not
        /// ObjectPath.
        /// </summary>
        private void ObjectMenuPopup()
        {
            bool connected = Connector is not null;
            bool pathAvailable = SettingsFile is not null && SettingsFile.NetworkPath != "";
            bool hasData = Data != null;

            ShowItem.Enabled = connected && pathAvailable && hasData;
            EditItem.Enabled = connected && pathAvailable && hasData && !_singleMode;
            AddFileItem.Enabled = connected && pathAvailable && !_singleMode;
            AddLinkItem.Enabled = connected && !_singleMode;
            // Download and Rename are offered only for files (GroupNo 0). The short-circuit on
            // hasData keeps Data from being dereferenced when it is null.
            DownloadItem.Enabled = connected && pathAvailable && hasData && Data.GroupNo == 0;
            RenameItem.Enabled = connected && hasData && Data.GroupNo == 0 && !_singleMode;
            DeleteItem.Enabled = connected && pathAvailable && hasData && !_singleMode;
        }

        /// <summary>
        /// In single mode, menu items that change data are disabled and drops are refused, while
        /// Show and double-click still open entries.
        /// </summary>
        private void SetSingleMode(bool singleMode)
        {
            _singleMode = singleMode;
            EditItem.Enabled = !singleMode;
            AddFileItem.Enabled = !singleMode;
            AddLinkItem.Enabled = !singleMode;
            RenameItem.Enabled = !singleMode;
            DeleteItem.Enabled = !singleMode;
        }
    }
}
