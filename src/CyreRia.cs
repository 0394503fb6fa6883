/*
 * Downloads an update package to the Update folder under the startup path, showing progress in a
 * form that mostly sits in the tray. The constructor reads the URL and show flag from args, clears
 * an old download that has a Completed marker, and on Load applies the saved proxy settings and
 * then starts the download through btnDown_Click. DownloadFile uses an asynchronous WebClient with
 * one retry; after a second error it starts ResumeDownloadFile on a new thread, which appends to
 * the partial file using an HTTP range request. On success, both paths write a Completed marker
 * file, may start an executable, and kill the current process. The proxy checkbox and fields are
 * saved through XmlCommon and applied through ProxyClass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Net;

namespace Belvotra.IxveLin.Update
{
    /// <summary>
    /// 自动更新类
    /// </summary>
    public class CyreRia : Form
    {
        /// <summary>
        /// btnTest_Click shows one of these two messages, depending on ProxyClass.TestProxy.
        /// </summary>
        private string msgSuccess = "Pass the test!";
        private string msgFailure = "Failed!";
        /// <summary>
        /// Default download address, replaced by args[0] when at least one argument is given.
        /// </summary>
        private string _url = "http://update-server.example/source/download/UpdateFile_zip.bmp";
        /// <summary>
        /// Set in the constructor and copied into txtPath; the downloads read txtPath.Text, not
        /// this field.
        /// </summary>
        private string _path = "";
        /// <summary>
        /// File name of the local download; CheckError deletes it, and status messages show it.
        /// </summary>
        private string _name = "CyreRiaFile.zip";
        /// <summary>
        /// True when there are no arguments or the second argument is "T". It makes Load show the
        /// form, and makes completion start the executable before the process is killed.
        /// </summary>
        private bool _isShow = false;
        /// <summary>
        /// 下载进度
        /// </summary>
        private static int percentProgress = 0;           
        /// <summary>
        /// Holds the thread returned by RunThread. It is replaced when the resume download starts,
        /// aborted by the pause button, and checked with IsAlive by btnPOK_Click.
        /// </summary>
        private Thread _downloadThread = null; 
        /// <summary>
        /// The WebClient created by the latest DownloadFile call; btnPOK_Click checks IsBusy so it
        /// does not start a second download over a running one.
        /// </summary>
        private WebClient _webClient = null;
     
        /// <summary>
        /// 构造初始化
        /// </summary>
        /// <param name="args">下载地址及是否显示界面</param>
        public CyreRia(string[] args)
        {
            InitializeComponent();
            // Closing is cancelled and the form is minimized and hidden to the tray, so the close
            // box never ends the process. Exit happens only through the Kill calls in ExitMainForm
            // and on completion.
            this.FormClosing += new FormClosingEventHandler((obj, ne) => { 
                ne.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
                HideMainForm();
            });
            SuperfluityClass.InvokeRun(() => {
                // Example: null or empty args keep the default URL and show the form; {url} sets
                // _url and stays hidden; {url, "T"} sets _url and shows the form.
                if (args == null || args.Length < 1) this._isShow = true;
                else if (!(args.Length < 1)) this._url = args[0];
                if (args != null && args.Length >= 2 && args[1] == "T") this._isShow = true;//由IxveLin程序开启并升级包

                // The local target is always StartupPath\Update\CyreRiaFile.zip, whatever URL is
                // used.
                this._path = Application.StartupPath + "\\Update\\" + _name;
                this.txtPath.Text = this._path;
            }, this);
            //检查是否因为断网什么的导致下载出错
            CheckError();
            
            // Proxy settings are loaded and applied before btnDown_Click runs, so the first
            // request already uses them.
            this.Load += new EventHandler((obj, ne) => {
                //加载代理设置
                try{
                    // infos starts with one element and is filled by reference. If fewer than five
                    // values come back, the indexing below throws and the empty catch leaves the
                    // remaining ProxyClass values as they were.
                    string[] infos = new string[]{"FALSE"};
                    XmlCommon.LoadManyWithoutUsercode("Proxy", "Proxy2", ref infos);
                    ProxyClass.IsProxy = infos[0].Equals("TRUE");
                    ProxyClass.ProxyUrl = infos[1];
                    ProxyClass.ProxyPort = infos[2];
                    ProxyClass.ProxyUserName = infos[3];
                    ProxyClass.ProxyPassword = infos[4];
                }catch{ }
                // The text boxes are filled from ProxyClass whether or not loading succeeded.
                this.txtUrl.Text = ProxyClass.ProxyUrl;
                this.txtPort.Text = ProxyClass.ProxyPort;
                this.txtPName.Text = ProxyClass.ProxyUserName;
                this.txtPPassword.Text = ProxyClass.ProxyPassword;
                // Changing Checked raises CheckedChanged, which runs SetProxy and saves the text
                // box values straight back.
                this.ckbIsProxy.Checked = ProxyClass.IsProxy;
                ProxyClass.SetProxy();//设置代理
                this.lblVel.Text = "v" + Application.ProductVersion;//版本号
                if (_isShow) ShowMainForm();
                // The download starts on every Load, even when the form stays hidden in the tray.
                this.btnDown_Click(null, null);
            });
            //设置UI
            this.SetEnableUI(this.ckbIsProxy.Checked);
            //端口只能输入数字
            this.txtPort.KeyPress += new KeyPressEventHandler(txtPort_KeyPress);
        }
        /// <summary>
        /// 更新按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnDown_Click(object sender, EventArgs e)
        {
            // DownloadFile runs on the thread returned by RunThread; the local path comes from the
            // txtPath label.
            this._downloadThread = SuperfluityClass.RunThread(() => this.DownloadFile(this._url, this.txtPath.Text));
        }

        /// <summary>
        /// 暂停按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnPause_Click(object sender, EventArgs e)
        {
            // Aborting the thread stops ResumeDownloadFile's read loop if it is running there. The
            // partial file stays on disk for a later resume.
            if (null != this._downloadThread) this._downloadThread.Abort();
            UpdateStatusBox(string.Format("Download stopped... {0}% done.", percentProgress));
            // Sleep blocks the calling thread for three seconds before the progress bar is reset.
            Thread.Sleep(3000);
            pgbDown.Value = 0;
           
        }

        /// <summary>
        /// 下载文件,异常时将以递归方式再下载一次
        /// </summary>
        /// <param name="downloadFileName"></param>
        /// <param name="localFileName"></param>
        private void DownloadFile(string downloadFileName, string localFileName)
        {
            // A URL ending in "//" has no file part, so nothing is downloaded.
            if (downloadFileName.EndsWith("//")) { return; }
            // Completion handler. dir is everything up to and including the last backslash, e.g.
            // "C:\App\Update\CyreRiaFile.zip" gives "C:\App\Update\", so the marker becomes
            // "C:\App\Update\Completed". The process is then killed, so nothing after this runs.
            Action actCompleted = () =>
            {
                this.UpdateStatusBox("Done downloading \"" + _name + "\"!");
                string dir = localFileName.Substring(0, localFileName.LastIndexOf("\\") + 1);
                FileStream fs = File.Create(dir + "Completed");
                fs.Close();
                SuperfluityClass.InvokeRun(() => {
                    if (this._isShow) {
                        string _exePath = Application.StartupPath + "\\IxveLin 2.0.exe";
                        System.Diagnostics.Process.Start(_exePath);
                    }
                    this.notifyIcon.Visible = false;//隐藏下角用于提示的图标
                    System.Diagnostics.Process.GetCurrentProcess().Kill();//完全关闭应用程序
                }, this);
            };
            try
            {
                //下载目录不存在则创建
                if (!Directory.Exists(Application.StartupPath + "\\Update\\")) Directory.CreateDirectory(Application.StartupPath + "\\Update\\");
                // Captured by the completed handler, so it counts retries across calls; it allows
                // exactly one WebClient retry.
                int times = 0;

                WebClient wc = this._webClient = new WebClient();
                wc.Proxy = WebRequest.DefaultWebProxy;//使用代理.
                // Progress errors are swallowed so a failed UI update does not interrupt the
                // transfer.
                wc.DownloadProgressChanged += (a,b) =>  {
                    try
                    {
                        SuperfluityClass.InvokeRun(() => { this.pgbDown.Value = b.ProgressPercentage; }, this);
                        // The percentage shown is read back from the bar that was just set.
                        this.UpdateStatusBox(string.Format("In progress \"{0}\" ({1}%)", this._name, this.pgbDown.Value.ToString()));
                    }
                    catch
                    {
                    }
	            };
                // Three outcomes: an error on the first try retries with the same client; an error
                // on the retry disposes the client and switches to ResumeDownloadFile; no error
                // runs actCompleted.
                wc.DownloadFileCompleted += delegate(object a, AsyncCompletedEventArgs b)
                {
                    if (b.Error != null)
                    {
                        if (times < 1)
                        {
                            times++;
                            SuperfluityClass.InvokeRun(() => this.Text = "CyreRia..." + times.ToString(), this);
                            wc.Proxy = WebRequest.DefaultWebProxy;//使用代理.
                            // SpinWait(1000) busy-waits for 1000 spin iterations, a short pause
                            // before the retry.
                            System.Threading.Thread.SpinWait(1000);//延迟运行重试
                            wc.DownloadFileAsync(new Uri(downloadFileName), localFileName);//重新下载
                        }
                        //“重试”机会已经用完，改用断点续传方式进行下载
                        else
                        {
                            // The local path is read from txtPath, as btnDown_Click does, and the
                            // client is disposed before the resume thread starts.
                            string dpath = "";
                            SuperfluityClass.InvokeRun(() =>
                            {
                                dpath = this.txtPath.Text;
                                this.Text = "CyreRia...next";
                                try
                                {
                                    wc.Dispose();
                                }
                                catch
                                {
                                }
                            }, this);
                            // The new thread replaces _downloadThread, so pause and btnPOK now act
                            // on the resume download.
                            this._downloadThread = SuperfluityClass.RunThread(() => this.ResumeDownloadFile(this._url, dpath));
                        }
                    }
                    else actCompleted.Invoke();
                };
                // DownloadFileAsync returns at once, so this thread ends here; the rest of the
                // work happens in the two event handlers above.
                wc.DownloadFileAsync(new Uri(downloadFileName), localFileName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Synchronous HTTP download that continues whatever partial file is already at
        /// localFileName, with the same completion steps as DownloadFile.
        /// </summary>
        private void ResumeDownloadFile(string downloadFileName, string localFileName)
        {
            if (downloadFileName.EndsWith("//")) { return; }
            Action actCompleted = () =>
            {
                this.UpdateStatusBox("Done downloading \"" + _name + "\"!");
                string dir = localFileName.Substring(0, localFileName.LastIndexOf("\\") + 1);
                FileStream fs = File.Create(dir + "Completed");
                fs.Close();
                SuperfluityClass.InvokeRun(() => {
                    if (this._isShow)
                    {
                        string _exePath = Application.StartupPath + "\\IxveLin 2.0.exe";
                        System.Diagnostics.Process.Start(_exePath);
                    }
                    this.notifyIcon.Visible = false;//隐藏下角用于提示的图标
                    System.Diagnostics.Process.GetCurrentProcess().Kill();//完全关闭应用程序
                }, this);
            };
            // Declared outside act so the finally block can close whatever the last run of act
            // opened.
            Stream streamResponse = null;
            Stream fileStream = null;
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            try
            {
                this.UpdateStatusBox("Begin downloading \"" + _name + "\"...");
                // Assigned null first so the lambda can call itself to restart the download.
                Action act = null;
                act = () =>
                {
                    long totalSize = 0;
                    if (!Directory.Exists(Application.StartupPath + "\\Update\\")) Directory.CreateDirectory(Application.StartupPath + "\\Update\\");
                    // Append mode creates the file or opens it at its end; its Length is the
                    // number of bytes already on disk, which becomes the resume offset.
                    fileStream = new FileStream(localFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    totalSize = fileStream.Length;
                    // This first request is used only to compare the server's ContentLength with
                    // the local size.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(downloadFileName);
                    request.Credentials = CredentialCache.DefaultCredentials;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Example: server 5,000,000 bytes and local 5,000,000 bytes means the file is
                    // complete, so actCompleted runs without downloading.
                    if (response.ContentLength.Equals(totalSize))//检查是否下载完成
                    {
                        actCompleted();
                        if (response != null) response.Close();
                        if (request != null) request.Abort();
                    }
                    else
                    {
                        // Example: local 6,000 bytes against a 5,000-byte server file; the local
                        // file is deleted and restarted empty at offset 0.
                        if (totalSize > response.ContentLength)//文件大于服务器文件
                        {
                            if (fileStream != null) fileStream.Close();
                            File.Delete(localFileName);
                            fileStream = new FileStream(localFileName, FileMode.Append, FileAccess.Write, FileShare.None);
                            totalSize = fileStream.Length;
                        }
                        if (response != null) response.Close();
                        if (request != null) request.Abort();
                        webRequest = (HttpWebRequest)WebRequest.Create(downloadFileName);
                        webRequest.Credentials = CredentialCache.DefaultCredentials;
                        // Requests the bytes from the offset to the end; e.g. a 2,048-byte local
                        // file sends Range: bytes=2048-.
                        webRequest.AddRange(totalSize);
                        webResponse = (HttpWebResponse)webRequest.GetResponse();
                        // Any status other than 206 means the whole body is coming, so the file is
                        // truncated with FileMode.Create and the offset is reset to 0.
                        if (webResponse.StatusCode != HttpStatusCode.PartialContent)//服务器不支持断点续传，从头写起
                        {
                            fileStream.Close();
                            fileStream = new FileStream(localFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                            totalSize = 0;
                        }
                        // Expected final size is the remaining length plus the offset, e.g. 3,000
                        // + 2,048 = 5,048.
                        long fileSize = webResponse.ContentLength + totalSize;
                        streamResponse = webResponse.GetResponseStream();
                        int nReadSize = 0;
                        // The body is copied in 2048-byte chunks, and the running total is updated
                        // after each write.
                        byte[] bytes = new byte[2048];
                        while ((nReadSize = streamResponse.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            fileStream.Write(bytes, 0, nReadSize);
                            totalSize += nReadSize;
                            // Receiving more than the expected size restarts act from the top;
                            // return then leaves this loop.
                            if (totalSize > fileSize)
                            {
                                act();//重新下载
                                return;
                            }
                            else
                            {
                                // UpdateProgress sets percentProgress, which the status line on
                                // the next statement shows.
                                SuperfluityClass.InvokeRun(() => this.UpdateProgress(totalSize, fileSize), this);
                                this.UpdateStatusBox(string.Format("In progress \"{0}\"\r\nSize={1}({2}%)", this._name, totalSize, percentProgress));
                            }
                        }
                        // The file is closed before actCompleted, because that kills the process.
                        fileStream.Close();//结束进程前写完文件
                        actCompleted();
                    }
                };
                act();
            }
            catch{}
            finally
            {
                // Failures end in the empty catch, and this cleanup leaves the partial file on
                // disk for a later resume.
                if (webRequest != null) webRequest.Abort();
                if (webResponse != null) webResponse.Close();
                if (streamResponse != null) streamResponse.Close();
                if (fileStream != null) fileStream.Close();
            }
        }

        /// <summary>
        /// 检查是否因为断网什么的导致下载出错
        /// </summary>
        private void CheckError()
        {
            string filename,dir;
            filename = "Completed";
            dir = Application.StartupPath + @"\UpDate\";
            // With a marker and a zip, both are deleted so a fresh download starts. A marker alone
            // is just removed. Without a marker, any partial file is left in place.
            if (File.Exists(dir + filename))//存在完成标记，则清理标记及已下载的文件
            {
                if (!File.Exists(dir + _name)) File.Delete(dir + filename);
                else
                {
                    try
                    {
                        File.Delete(dir + _name);
                        File.Delete(dir + filename);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// 显示主窗体
        /// </summary>
        private void ShowMainForm()
        {
            // The form is restored, put in the taskbar, and brought to the front, while the tray
            // icon is hidden.
            this.Show();//显示主窗体..
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;//将窗体展示到任务栏下面
            this.Activate();//获得焦点，到最上层显示
            this.notifyIcon.Visible = false;
        }
        /// <summary>
        /// 隐藏主窗体
        /// </summary>
        private void HideMainForm()
        {
            // The tray icon is shown before the form is hidden, so the user can still reach it by
            // double-click or through the Close menu.
            this.notifyIcon.Visible = true;
            this.Hide();
            this.ShowInTaskbar = false;
        }
        /// <summary>
        /// 退出应用程序
        /// </summary>
        private void ExitMainForm()
        {
            DialogResult dr;
            // Button2, Cancel, is the default, so pressing Enter does not end the download.
            dr = MessageBox.Show("Stop and close?", "Alert",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2);
            if (dr == DialogResult.OK)
            {
                this.notifyIcon.Visible = false;//隐藏下角用于提示的图标
		        // Kill ends the process at once, bypassing the cancelled FormClosing handler.
		        System.Diagnostics.Process.GetCurrentProcess().Kill();//完全关闭应用程序
            }
        }

        /// <summary>
        /// 更新进度条
        /// </summary>
        /// <param name="totalSize"></param>
        /// <param name="fileSize"></param>
        private void UpdateProgress(long totalSize, long fileSize)
        {
            // Integer percentage: (totalSize * 100) / fileSize in long arithmetic, e.g. 2,524 of
            // 5,048 gives 50.
            percentProgress = Convert.ToInt32((totalSize * 100) / fileSize);
            pgbDown.Value = percentProgress;
        }
        
        /// <summary>
        /// 批量设置状态栏的文本
        /// </summary>
        /// <param name="str"></param>
        private void UpdateStatusBox(string str)
        {
            // Every status update goes through InvokeRun with this form, since callers include the
            // download threads.
            SuperfluityClass.InvokeRun(() => this.lblStatus.Text = str, this);
        }

        /// <summary>
        /// 双击菜单显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a left double-click restores the form, and only while it is minimized.
            if (e.Button != MouseButtons.Left) return;
            if (this.WindowState == FormWindowState.Minimized)
            {
                ShowMainForm();
            }
        }
        
        /// <summary>
        /// 窗体最小化时设置不显示在任务栏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CyreRia_SizeChanged(object sender, EventArgs e)
        {
            // Minimizing hides the form to the tray; the FormClosing handler reaches this too by
            // setting Minimized.
            if (this.WindowState == FormWindowState.Minimized)
            {
                HideMainForm();
            }
        }
        /// <summary>
        /// 菜单－打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mOpen_Click(object sender, EventArgs e)
        {
            ShowMainForm();
        }

        /// <summary>
        /// 菜单－关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mClose_Click(object sender, EventArgs e)
        {
            ExitMainForm();
        }

        /// <summary>
        /// 是否使用代理服务器的按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ckbIsProxy_CheckedChanged(object sender, EventArgs e)
        {
            // The fields' enabled state follows the checkbox, and the new choice is saved and
            // applied at once.
            this.SetEnableUI(this.ckbIsProxy.Checked);
            this.SetProxy();
        }
        /// <summary>
        /// 确认代理信息后重新下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPOK_Click(object sender, EventArgs e)
        {
            // New proxy values are applied first; a download restarts only when the current thread
            // has ended and no WebClient transfer is running.
            this.SetProxy();
            //重新开启下载线程
            if (!this._downloadThread.IsAlive && (this._webClient == null || !this._webClient.IsBusy)) this.btnDown_Click(null, null);
        }
        /// <summary>
        /// 测试代理服务器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTest_Click(object sender, EventArgs e)
        {
            this.SetProxy();
            // The form's current values are saved and applied before the proxy is tested.
            if (ProxyClass.TestProxy()) MessageBox.Show(msgSuccess);
            else MessageBox.Show(msgFailure);
        }
        /// <summary>
        /// 端口只能输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits, Enter and Backspace are accepted; setting Handled drops any other
            // character.
            if (!Char.IsNumber(e.KeyChar) && e.KeyChar != '\r' && e.KeyChar != (char)Keys.Back)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 代理选择框点击后与其相关的UI
        /// </summary>
        /// <param name="isEnable"></param>
        private void SetEnableUI(bool isEnable)
        {
            // The proxy fields and their two buttons are enabled with the checkbox, and the form
            // is taller when they are enabled.
            this.txtUrl.Enabled = isEnable;
            this.txtPort.Enabled = isEnable;
            this.txtPName.Enabled = isEnable;
            this.txtPPassword.Enabled = isEnable;
            this.btnPOK.Enabled = isEnable;
            this.btnTest.Enabled = isEnable;
            if (isEnable) this.Height = 249;
            else this.Height = 154;
        }
        /// <summary>
        /// 设置代理
        /// </summary>
        private void SetProxy()
        {
            // ProxyClass is updated, then the values are saved under the same keys and in the
            // order Load reads them: flag, address, port, user name, password.
            ProxyClass.IsProxy = this.ckbIsProxy.Checked;
            ProxyClass.SetProxy(this.txtUrl.Text, this.txtPort.Text, this.txtPName.Text, this.txtPPassword.Text);
            XmlCommon.SaveManyWithoutUsercode("Proxy", "Proxy2", new string[] { this.ckbIsProxy.Checked ? "TRUE" : "FALSE", this.txtUrl.Text, this.txtPort.Text, this.txtPName.Text, this.txtPPassword.Text });
        }
        #region 设计器代码
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tray icon and its menu, so disposing it removes them.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CyreRia));
            this.lblStatus = new System.Windows.Forms.Label();
            this.pgbDown = new System.Windows.Forms.ProgressBar();
            this.menuIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mClose = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.txtPath = new System.Windows.Forms.Label();
            this.ckbIsProxy = new System.Windows.Forms.CheckBox();
            this.btnTest = new System.Windows.Forms.Button();
            this.btnPOK = new System.Windows.Forms.Button();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblPPassword = new System.Windows.Forms.Label();
            this.lblUrl = new System.Windows.Forms.Label();
            this.lblPName = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.txtPPassword = new System.Windows.Forms.TextBox();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.txtPName = new System.Windows.Forms.TextBox();
            this.lblVel = new System.Windows.Forms.Label();
            this.menuIcon.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.BackColor = System.Drawing.SystemColors.Control;
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblStatus.Location = new System.Drawing.Point(12, 26);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(480, 34);
            this.lblStatus.TabIndex = 13;
            // 
            // pgbDown
            // 
            this.pgbDown.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pgbDown.Location = new System.Drawing.Point(12, 64);
            this.pgbDown.Name = "pgbDown";
            this.pgbDown.Size = new System.Drawing.Size(482, 23);
            this.pgbDown.TabIndex = 10;
            // 
            // menuIcon
            // 
            this.menuIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mClose});
            this.menuIcon.Name = "menuIcon";
            this.menuIcon.Size = new System.Drawing.Size(109, 26);
            // 
            // mClose
            // 
            this.mClose.Name = "mClose";
            this.mClose.Size = new System.Drawing.Size(108, 22);
            this.mClose.Text = "Close";
            this.mClose.Click += new System.EventHandler(this.mClose_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.menuIcon;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "CyreRia";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // txtPath
            // 
            this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPath.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtPath.Location = new System.Drawing.Point(12, 5);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(480, 21);
            this.txtPath.TabIndex = 15;
            this.txtPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ckbIsProxy
            // 
            this.ckbIsProxy.AutoSize = true;
            this.ckbIsProxy.Location = new System.Drawing.Point(12, 100);
            this.ckbIsProxy.Name = "ckbIsProxy";
            this.ckbIsProxy.Size = new System.Drawing.Size(210, 16);
            this.ckbIsProxy.TabIndex = 22;
            this.ckbIsProxy.Text = "Use a proxy server for your LAN";
            this.ckbIsProxy.UseVisualStyleBackColor = true;
            this.ckbIsProxy.CheckedChanged += new System.EventHandler(this.ckbIsProxy_CheckedChanged);
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(392, 182);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 21;
            this.btnTest.Text = "Test proxy";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnPOK
            // 
            this.btnPOK.Location = new System.Drawing.Point(225, 182);
            this.btnPOK.Name = "btnPOK";
            this.btnPOK.Size = new System.Drawing.Size(153, 23);
            this.btnPOK.TabIndex = 20;
            this.btnPOK.Text = "Set and download again";
            this.btnPOK.UseVisualStyleBackColor = true;
            this.btnPOK.Click += new System.EventHandler(this.btnPOK_Click);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(365, 137);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(35, 12);
            this.lblPort.TabIndex = 24;
            this.lblPort.Text = "Port:";
            // 
            // lblPPassword
            // 
            this.lblPPassword.AutoSize = true;
            this.lblPPassword.Location = new System.Drawing.Point(264, 159);
            this.lblPPassword.Name = "lblPPassword";
            this.lblPPassword.Size = new System.Drawing.Size(59, 12);
            this.lblPPassword.TabIndex = 26;
            this.lblPPassword.Text = "Password:";
            // 
            // lblUrl
            // 
            this.lblUrl.AutoSize = true;
            this.lblUrl.Location = new System.Drawing.Point(35, 137);
            this.lblUrl.Name = "lblUrl";
            this.lblUrl.Size = new System.Drawing.Size(53, 12);
            this.lblUrl.TabIndex = 23;
            this.lblUrl.Text = "Address:";
            // 
            // lblPName
            // 
            this.lblPName.AutoSize = true;
            this.lblPName.Location = new System.Drawing.Point(35, 159);
            this.lblPName.Name = "lblPName";
            this.lblPName.Size = new System.Drawing.Size(65, 12);
            this.lblPName.TabIndex = 25;
            this.lblPName.Text = "User name:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(415, 133);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(58, 21);
            this.txtPort.TabIndex = 17;
            // 
            // txtPPassword
            // 
            this.txtPPassword.Location = new System.Drawing.Point(326, 155);
            this.txtPPassword.Name = "txtPPassword";
            this.txtPPassword.Size = new System.Drawing.Size(147, 21);
            this.txtPPassword.TabIndex = 19;
            this.txtPPassword.UseSystemPasswordChar = true;
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new System.Drawing.Point(105, 133);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(203, 21);
            this.txtUrl.TabIndex = 16;
            // 
            // txtPName
            // 
            this.txtPName.Location = new System.Drawing.Point(105, 155);
            this.txtPName.Name = "txtPName";
            this.txtPName.Size = new System.Drawing.Size(151, 21);
            this.txtPName.TabIndex = 18;
            // 
            // lblVel
            // 
            this.lblVel.AutoSize = true;
            this.lblVel.Location = new System.Drawing.Point(413, 101);
            this.lblVel.Name = "lblVel";
            this.lblVel.Size = new System.Drawing.Size(0, 12);
            this.lblVel.TabIndex = 27;
            // 
            // CyreRia
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 217);
            this.Controls.Add(this.lblVel);
            this.Controls.Add(this.ckbIsProxy);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnPOK);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.lblPPassword);
            this.Controls.Add(this.lblUrl);
            this.Controls.Add(this.lblPName);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.txtPPassword);
            this.Controls.Add(this.txtUrl);
            this.Controls.Add(this.txtPName);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.pgbDown);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CyreRia";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CyreRia";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.SizeChanged += new System.EventHandler(this.CyreRia_SizeChanged);
            this.menuIcon.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Container created in InitializeComponent; it holds the tray icon and context menu.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar pgbDown;
        private System.Windows.Forms.ContextMenuStrip menuIcon;
        private System.Windows.Forms.ToolStripMenuItem mClose;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// A Label despite its prefix; its Text is the local path both download methods write to.
        /// </summary>
        private System.Windows.Forms.Label txtPath;
        /// <summary>
        /// Its Checked value decides, through SetProxy, whether ProxyClass uses a proxy.
        /// </summary>
        public System.Windows.Forms.CheckBox ckbIsProxy;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Button btnPOK;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label lblPPassword;
        private System.Windows.Forms.Label lblUrl;
        private System.Windows.Forms.Label lblPName;
        /// <summary>
        /// The four proxy text boxes are public; SetProxy and the Load handler move their values to
        /// and from ProxyClass.
        /// </summary>
        public System.Windows.Forms.TextBox txtPort;
        public System.Windows.Forms.TextBox txtPPassword;
        public System.Windows.Forms.TextBox txtUrl;
        public System.Windows.Forms.TextBox txtPName;
        private System.Windows.Forms.Label lblVel;
        #endregion

    }
}
