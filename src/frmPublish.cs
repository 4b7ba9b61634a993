/*
 * Clicking the form's one button rebuilds an update manifest from the files in a release folder.
 * It loads OperationPerformanceupdate.xml from the startup folder and empties its fileList node.
 * It then walks the operationFileList folder recursively, adding one file element per file, and
 * saves the XML back in place. make sets absPath and resets the static filecount before getFile
 * runs, because getFile reads the first and increments the second.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace OperationPerformanceClient.Publish
{
    public class frmPublish : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button button1;
        private string webPath = "";
        private string absPath = "";
        private static int filecount = 0;
        public frmPublish()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            make();
        }


        private void make()
        {
            // filecount is static and outlives the form, so without this reset a second publish
            // would add to the previous total.
            filecount = 0;
            /**打开XML**/
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Path.Combine(Application.StartupPath, "OperationPerformanceupdate.xml"));
            /**删除原始的RemoteFileList**/
            XmlNode RemoteFileList = xmlDoc.SelectSingleNode("/update/fileList");
            // RemoveAll clears the node's attributes as well as its child file elements.
            RemoteFileList.RemoveAll();
            webPath = xmlDoc.SelectSingleNode("update").Attributes["webpath"].Value;
            absPath = Path.Combine(Application.StartupPath, "operationFileList") + Path.DirectorySeparatorChar;
            /**批量生产UpdateFile节点元素**/
            getFile(absPath, RemoteFileList, xmlDoc);
            // This runs only after the recursion has finished, when filecount holds every file
            // found.
            xmlDoc.SelectSingleNode("update").Attributes["count"].Value = filecount.ToString();
            /**保存XML文件**/
            xmlDoc.Save(Path.Combine(Application.StartupPath, "OperationPerformanceupdate.xml"));
            MessageBox.Show("发布成功！");
            this.Close();
        }

        private void getFile(string path, XmlNode xn, XmlDocument xd)
        {
            // Files in a folder are added before any file in its subfolders, giving a depth-first
            // order.
            string[] allFiles = Directory.GetFiles(path);
            string[] allDir = Directory.GetDirectories(path);
            foreach (string filePath in allFiles)
            {
                filecount++;
                FileInfo fi = new FileInfo(filePath);
                XmlElement element = xd.CreateElement("file");
                element.SetAttribute("name", fi.Name);
                // Paths are stored relative to the release folder by removing absPath, which ends
                // in a separator, so "sub\a.dll" has no leading separator; the replacement is
                // case-sensitive.
                element.SetAttribute("virname", fi.FullName.Replace(absPath, ""));
                element.SetAttribute("size", fi.Length.ToString());
                element.SetAttribute("lastwritedate", fi.LastWriteTime.ToString());
                element.SetAttribute("version", FileVersionInfo.GetVersionInfo(fi.FullName).FileVersion);
                xn.AppendChild(element);
                // The name match ignores case. If kpi.exe appears in several folders, the one
                // visited last sets the version.
                if (fi.Name.ToLower() == "kpi.exe")
                {
                    xd.SelectSingleNode("update").Attributes["version"].Value = FileVersionInfo.GetVersionInfo(fi.FullName).FileVersion;

                }

            }
            foreach (string dirPath in allDir)
            {
                getFile(dirPath, xn, xd);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPublish));
            this.button1 = new Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(65, 33);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(83, 42);
            this.button1.TabIndex = 0;
            this.button1.Text = "发布";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // frmPublish
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(220, 126);
            this.Controls.Add(this.button1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmPublish";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "绩效考核系统发布更新";
            this.ResumeLayout(false);
        }
    }
}
