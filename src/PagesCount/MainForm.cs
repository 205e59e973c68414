/*
 * A window that counts pages under a chosen folder. The folder and window position are restored
 * from and saved to the current user's registry, and Start is enabled only for an existing folder.
 * Clicking Start runs a BackgroundWorker that first builds a Folder tree of matching files, then
 * counts pages file by file: PDF and TIFF files through PdfInfo, other image types as one page.
 * The UI and worker share inWork, which Stop clears to end the loops, and perc, which drives the
 * progress bar painted inside the Start button. On completion the tree view shows each folder's
 * total pages, subfolders included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Microsoft.Win32;

namespace PagesCount
{
  public partial class MainForm : Form
  {
    public MainForm()
    {
      InitializeComponent();
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
      using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"HKEY_CURRENT_USER\Software\Northwind Labs\Move files"))
      {
        textBoxInput.Text = (string)rk.GetValue("input-folder", "");

        // The position is stored as "x y" and restored only when both parts parse, are
        // non-negative and lie at least 32 pixels inside the primary monitor; "1900 100" on a
        // screen 1920 wide is ignored.
        string last = (string)rk.GetValue("position", "");
        if (last.Length > 0)
        {
          string[] s = last.Split(new char[] { ' ' });
          if (s.Length == 2)
          {
            int x = 0, y = 0;
            if (Int32.TryParse(s[0], out x) && Int32.TryParse(s[1], out y) && x >= 0 && y >= 0)
            {
              Size size = SystemInformation.PrimaryMonitorSize;
              if (x + 32 < size.Width && y + 32 < size.Height)
              {
                this.Location = new Point(x, y);
              }
            }
          }
        }
      }
    }

    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"HKEY_CURRENT_USER\Software\Northwind Labs\Move files"))
      {
        rk.SetValue("input-folder", textBoxInput.Text);
        rk.SetValue("position", Location.X.ToString() + " " + Location.Y.ToString());
      }
    }

    private void buttonInput_Click(object sender, EventArgs e)
    {
      using (FolderBrowserDialog fbd = new FolderBrowserDialog())
      {
        fbd.SelectedPath = textBoxInput.Text;
        if (fbd.ShowDialog() == DialogResult.OK)
          textBoxInput.Text = fbd.SelectedPath;
      }
    }

    private void textBoxInput_TextChanged(object sender, EventArgs e)
    {
      string path = textBoxInput.Text.Trim();
      bool enabled = false;
      // Start is usable only for an existing directory; surrounding whitespace is ignored for this
      // test.
      if (path.Length > 0 && Directory.Exists(path))
      {
        enabled = true;
      }
      this.buttonStart.Enabled = enabled;
    }

    public bool inWork = false;
    private Folder root;
    private BackgroundWorker worker;
    
    private void buttonStart_Click(object sender, EventArgs e)
    {
      // The same button starts and stops; clearing the flag makes the loops quit at their next
      // check, and the worker clears it itself when done. A stopped run that has not completed yet
      // keeps the next run from starting.
      if (!inWork && worker != null && worker.IsBusy)
        return;
      inWork = !inWork;
      if (inWork)
      {
        treeViewFolder.Nodes.Clear();
        perc = 0;
        // Only the last path segment is kept, so the root node shows the folder name; a drive root
        // shows as typed.
        string name = Path.GetFileName(textBoxInput.Text.TrimEnd('\\', '/'));
        root = new Folder(null, name.Length > 0 ? name : textBoxInput.Text);

        BackgroundWorker bw = new BackgroundWorker();
        worker = bw;
        bw.WorkerReportsProgress = true;
        bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
        bw.DoWork += new DoWorkEventHandler(bw_DoWork);
        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
        bw.RunWorkerAsync(new ThreadArgs(bw, textBoxInput.Text));
      }
    }

    private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A scan that failed did not reach the end of bw_DoWork, so the flag is cleared here too.
      inWork = false;
      buttonStart.Refresh();
      Application.DoEvents();
      if (e.Error != null)
      {
        MessageBox.Show(this, e.Error.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // Totals include all subfolders; the label adds "s" only above one, so 3 gives "<3 pages>"
      // while 0 and 1 give "page".
      int pages = root.GetPageCount();
      TreeNode tn = treeViewFolder.Nodes.Add(root.name + "      <" + pages.ToString() + " page" + (pages > 1 ? "s" : "") + ">");
      AddNodes(tn, root);
      tn.Expand();
    }

    /// <summary>
    /// Skips folders whose subtree totals 0 pages; since GetPageCount covers the whole subtree,
    /// none of their descendants has pages either.
    /// </summary>
    private void AddNodes(TreeNode tn, Folder folder)
    {
      foreach (Folder f in folder.subfolders)
      {
        int pages = f.GetPageCount();
        if (pages > 0)
        {
          TreeNode tnf = tn.Nodes.Add(f.name + "      <" + pages.ToString() + " page" + (pages > 1 ? "s" : "") + ">");
          AddNodes(tnf, f);
        }
      }
    }

    private void CollectFiles(string inputFolder, Folder folder)
    {
      // Extensions are compared after ToLower, so "SCAN.TIF" is included.
      string[] exts = { ".pdf", ".tif", ".tiff", ".png", ".jpg", ".bmp", ".gif", ".pcx", ".dcx" };
      foreach (string file in Directory.GetFiles(inputFolder))
      {
        bool right = false;
        string ext = Path.GetExtension(file).ToLower();
        foreach (string e in exts)
        {
          if (e == ext)
          {
            right = true;
            break;
          }
        }
        if (right)
        {
          folder.files.Add(inputFolder + "\\" + Path.GetFileName(file));
          Application.DoEvents();
        }
        // Checked after each file and before each subfolder so Stop cuts the scan short; the
        // partial tree is then not counted.
        if (!inWork)
          break;
      }

      foreach (string f in Directory.GetDirectories(inputFolder))
      {
        if (!inWork)
          break;
        Folder newFolder = new Folder(folder, Path.GetFileName(f));
        folder.subfolders.Add(newFolder);
        CollectFiles(inputFolder + "\\" + Path.GetFileName(f), newFolder);
      }
    }

    /// <summary>
    /// Walks the tree in the order CollectFiles built it. The running file count cf is passed
    /// through the recursion and returned, so progress accumulates across folders against the total
    /// nf.
    /// </summary>
    private int ProcessFolder(BackgroundWorker bw, Folder folder, int nf, int cf)
    {
      foreach (string file in folder.files)
      {
        if (!inWork)
          return cf;
        // Image files, and PDF or TIFF files whose opening throws, count as 1 page; a PDF or TIFF
        // that opens takes PdfInfo's count, which can be 0.
        int pageCount = 1;
        string ext = Path.GetExtension(file).ToLower();
        try
        {
          if (ext == ".pdf" || ext == ".tif" || ext == ".tiff")
          {
            using (PDFFunctionsITXTSharp.PdfInfo pdfInfo = PDFFunctionsITXTSharp.PdfInfo.Open(file))
            {
              pageCount = pdfInfo.PageCount;
            }
          }
        }
        catch
        {
        }
        folder.pages += pageCount;
        cf++;
        SetProgress(bw, nf, cf);
      }
      foreach (Folder f in folder.subfolders)
      {
        if (!inWork)
          return cf;
        cf = ProcessFolder(bw, f, nf, cf);
      }
      return cf;
    }

    private void SetProgress(BackgroundWorker bw, int nf, int cf)
    {
      // Maps progress into 3..100, leaving 1 and 2 for the collection phase; nf 200 and cf 100
      // give 52. nf is at least 1 here, since this runs only after counting a file the total
      // includes. Reporting only on change avoids a repaint for every file.
      int currentPerc = (int)(98L * cf / nf + 3);
      if (currentPerc > 100)
        currentPerc = 100;
      if (perc != currentPerc)
      {
        perc = currentPerc;
        bw.ReportProgress(perc);
      }
    }

    private void bw_DoWork(object sender, DoWorkEventArgs e)
    {
      ThreadArgs ta = (ThreadArgs)e.Argument;
      // Values 1 and 2 mark the start and end of file collection, so the bar moves before counting
      // begins.
      ta.bw.ReportProgress(1);
      CollectFiles(ta.inputFolder, root);
      ta.bw.ReportProgress(2);
      if (inWork)
      {
        ProcessFolder(ta.bw, root, root.GetFileCount(), 0);
      }
      inWork = false;
    }

    private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Runs on the UI thread; the forced refresh repaints the bar at once.
      perc = e.ProgressPercentage;
      buttonStart.Refresh();
      Application.DoEvents();
    }

    private int perc;

    private void buttonStart_Paint(object sender, PaintEventArgs e)
    {
      // The bar is inset 4 pixels and scaled by perc: a 389 pixel wide button gives 381 pixels,
      // and at 50 the bar is 190. Its colour is the back colour darkened to six sevenths.
      if (perc > 0)
      {
        Rectangle rct = buttonStart.ClientRectangle;
        rct.Inflate(-4, -4);
        rct.Width = rct.Width * perc / 100;
        Color col = buttonStart.BackColor;
        using (Brush br = new SolidBrush(Color.FromArgb(col.R * 6 / 7, col.G * 6 / 7, col.B * 6 / 7)))
        {
          e.Graphics.FillRectangle(br, rct);
        }
      }
      using (StringFormat sf = new StringFormat())
      {
        sf.Alignment = StringAlignment.Center;
        sf.LineAlignment = StringAlignment.Center;
        // The button has no Text of its own, so the caption is drawn here and follows inWork.
        e.Graphics.DrawString((inWork ? "Stop" : "Start"), this.buttonStart.Font, SystemBrushes.WindowText, new RectangleF(0, 0, buttonStart.ClientRectangle.Width, buttonStart.ClientRectangle.Height), sf);
      }
    }
  }

  /// <summary>
  /// Carries the worker and the start folder to bw_DoWork through RunWorkerAsync.
  /// </summary>
  class ThreadArgs
  {
    internal BackgroundWorker bw;
    internal string inputFolder;
    internal ThreadArgs(BackgroundWorker bw, string inputFolder)
    {
      this.bw = bw;
      this.inputFolder = inputFolder;
    }
  }

  /// <summary>
  /// One node of the scanned tree: files and pages cover only this folder, while GetFileCount and
  /// GetPageCount sum over the whole subtree.
  /// </summary>
  class Folder
  {
    internal Folder parent;
    internal string name;
    internal List<Folder> subfolders = new List<Folder>();
    internal List<string> files = new List<string>();
    internal int pages;
    internal int filesCount;

    internal Folder(Folder parent, string name)
    {
      this.parent = parent;
      this.name = name;
    }

    internal int GetFileCount()
    {
      int cf = files.Count;
      foreach (Folder f in subfolders)
      {
        cf += f.GetFileCount();
      }
      return cf;
    }

    internal int GetPageCount()
    {
      int cp = pages;
      foreach (Folder f in subfolders)
      {
        cp += f.GetPageCount();
      }
      return cp;
    }
  }
}
