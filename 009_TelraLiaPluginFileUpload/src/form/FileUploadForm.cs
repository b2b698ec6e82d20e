using System.ComponentModel;
using System.Windows.Forms;
using TelraLia.Plugin.FileUpload.entity;
using TelraLia.Pub.Utils.cache;

namespace TelraLia.Plugin.FileUpload.form
{
    /// <summary>
    /// 文件上传进度窗体: 待上传、已完成、出错三个列表, 各为一个表格(文件、状态、进度).
    /// 服务在界面线程上创建后以方法名"FileBatchUpload"缓存; 上传线程对列表的改动都同步地在界面线程上执行.
    /// </summary>
    public class FileUploadForm : Form
    {
        /// <summary>
        /// 待上传的文件
        /// </summary>
        public BindingSource fileUploadingBindingSource = new BindingSource();
        /// <summary>
        /// 上传完成的文件
        /// </summary>
        public BindingSource fileFinishedBindingSource = new BindingSource();
        /// <summary>
        /// 上传出错的文件
        /// </summary>
        public BindingSource fileErrBindingSource = new BindingSource();
        /// <summary>
        /// 选中后不再自动显示本窗体
        /// </summary>
        public CheckBox neverShowCheckBox = new CheckBox();

        /// <summary>
        /// Each list is a BindingList of FileUploadEntity behind its own BindingSource.
        /// </summary>
        public FileUploadForm()
        {
            Text = "文件上传";
            Width = 960;
            Height = 420;
            StartPosition = FormStartPosition.CenterScreen;

            // BindingList raises list-change events, so the bound grids refresh on Add and
            // RemoveAt.
            fileUploadingBindingSource.DataSource = new BindingList<FileUploadEntity>();
            fileFinishedBindingSource.DataSource = new BindingList<FileUploadEntity>();
            fileErrBindingSource.DataSource = new BindingList<FileUploadEntity>();

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            tabs.TabPages.Add(CreatePage("上传列表", fileUploadingBindingSource));
            tabs.TabPages.Add(CreatePage("已完成", fileFinishedBindingSource));
            tabs.TabPages.Add(CreatePage("出错", fileErrBindingSource));

            neverShowCheckBox.Text = "不再自动显示";
            neverShowCheckBox.Dock = DockStyle.Bottom;

            Controls.Add(tabs);
            Controls.Add(neverShowCheckBox);
        }

        private static TabPage CreatePage(string title, BindingSource source)
        {
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            // Only the columns below appear. Each binds by DataPropertyName to the
            // FileUploadEntity property of that name; a renamed property leaves its column empty.
            grid.AutoGenerateColumns = false;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.RowTemplate.Height = 32;
            grid.Columns.Add(CreateColumn("fileShowName", "文件名", 180));
            grid.Columns.Add(CreateColumn("fileSize", "大小(字节)", 90));
            grid.Columns.Add(CreateColumn("status", "状态", 70));
            // An image column, so the "progress" property has to yield an image.
            DataGridViewImageColumn progress = new DataGridViewImageColumn();
            progress.DataPropertyName = "progress";
            progress.HeaderText = "进度";
            progress.Width = 206;
            grid.Columns.Add(progress);
            grid.Columns.Add(CreateColumn("speed", "速度", 80));
            grid.Columns.Add(CreateColumn("remaining", "剩余时间", 70));
            grid.Columns.Add(CreateColumn("finishTime", "结束时间", 130));
            grid.Columns.Add(CreateColumn("msg", "信息", 200));
            grid.DataSource = source;

            TabPage page = new TabPage(title);
            page.Controls.Add(grid);
            return page;
        }

        private static DataGridViewTextBoxColumn CreateColumn(string property, string header, int width)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = property;
            column.HeaderText = header;
            column.Width = width;
            return column;
        }

        /// <summary>
        /// 加入上传列表(返回时已加入)
        /// </summary>
        public void AddUploadFile(FileUploadEntity file)
        {
            // Invoke waits, so the file is in the list when this returns.
            OnUiThread(delegate { fileUploadingBindingSource.Add(file); });
        }

        /// <summary>
        /// 上传列表中的第index个移到出错列表
        /// </summary>
        public void MoveToErr(int index)
        {
            MoveTo(index, fileErrBindingSource);
        }

        /// <summary>
        /// 上传列表中的第index个移到已完成列表
        /// </summary>
        public void MoveToFinish(int index)
        {
            MoveTo(index, fileFinishedBindingSource);
        }

        /// <summary>
        /// 上传列表中的第index个移到上传列表末尾
        /// </summary>
        public void MoveToEnd(int index)
        {
            // Removing and re-adding to the same list puts the item last. Items after index shift
            // down by one.
            MoveTo(index, fileUploadingBindingSource);
        }

        /// <summary>
        /// index is taken at the moment the UI thread runs the action. Out of range throws, and
        /// Invoke passes that back to the caller. Every move shifts later indexes down by one.
        /// </summary>
        private void MoveTo(int index, BindingSource target)
        {
            OnUiThread(delegate
            {
                object file = fileUploadingBindingSource[index];
                fileUploadingBindingSource.RemoveAt(index);
                // Removed before added, so MoveToEnd does not duplicate the item.
                target.Add(file);
            });
        }

        private static void OnUiThread(MethodInvoker action)
        {
            // Marshals through the main form, not this one, so this form's handle need not exist.
            // mainForm must be set with a created handle. Invoke blocks the upload thread until
            // the list change is done.
            FormStaticCache.mainForm.Invoke(action);
        }

        /// <summary>
        /// 关闭时只隐藏: 窗体留在缓存中, 上传继续.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a user close is cancelled. Closes from code or at Windows shutdown still go
            // through and dispose the cached form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            // Called after setting Cancel so FormClosing handlers see it.
            base.OnFormClosing(e);
        }
    }
}
