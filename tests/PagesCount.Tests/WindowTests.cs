/*
 * Drives the counting window end to end: each test writes the saved folder and position into the
 * registry, runs its body on the shared UI thread through OnUi, and works the form's controls by
 * name. A count is watched by clicking Start and pumping messages until the folder tree fills,
 * then comparing node paths whose labels carry each folder's page total. A failure on the UI
 * thread is rethrown on the test's thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace PagesCount.Tests
{
  /// <summary>
  /// Runs each test's window on one thread that the tests keep: Mono's WindowsForms posts the
  /// BackgroundWorker's events to the first thread that made a window, and a message loop driven
  /// from another thread through Invoke can miss its quit message. The test pumps the window's
  /// messages itself while it waits.
  /// </summary>
  public class WindowTests
  {
    /// <summary>
    /// The window keeps its folder and position under this key; Save overwrites both before each
    /// test so none sees settings left by another.
    /// </summary>
    private const string Key = @"HKEY_CURRENT_USER\Software\Northwind Labs\Move files";
    /// <summary>
    /// Queue of bodies for the UI thread, taken in order and run one at a time.
    /// </summary>
    private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static WindowTests()
    {
      // The thread runs queued actions one after another for the whole test run, so every window
      // is made on this same thread.
      Thread ui = new Thread(() =>
      {
        foreach (Action a in work.GetConsumingEnumerable())
          a();
      });
      // Background, so the foreach blocked in GetConsumingEnumerable does not keep the process
      // alive after the last test.
      ui.IsBackground = true;
      // WindowsForms windows need a single-threaded apartment.
      ui.SetApartmentState(ApartmentState.STA);
      ui.Start();
    }

    private static void OnUi(Action body)
    {
      // Blocks the test's thread until body has run on the UI thread.
      ExceptionDispatchInfo error = null;
      using (ManualResetEventSlim done = new ManualResetEventSlim())
      {
        work.Add(() =>
        {
          try
          {
            body();
          }
          catch (Exception e)
          {
            // Reflection wraps whatever Main throws in a TargetInvocationException, so it is
            // unwrapped to show the real failure.
            error = ExceptionDispatchInfo.Capture(e is TargetInvocationException ? e.InnerException : e);
          }
          // Set even after a failure; otherwise done.Wait would block forever.
          done.Set();
        });
        done.Wait();
      }
      // ExceptionDispatchInfo.Throw keeps the stack from the UI thread, so an Assert failure
      // points at its own line.
      if (error != null)
        error.Throw();
    }

    private static void Save(string folder, string position)
    {
      // CreateSubKey also makes the key when it does not yet exist.
      using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(Key))
      {
        rk.SetValue("input-folder", folder);
        rk.SetValue("position", position);
      }
    }

    /// <summary>
    /// Opens the window as Program.Main makes it; the caller disposes of it.
    /// </summary>
    private static MainForm Open()
    {
      MainForm form = new MainForm();
      form.Show();
      // Pumps messages until the form reports Visible before handing it over.
      WaitFor(() => form.Visible);
      return form;
    }

    /// <summary>
    /// Polls every 10 ms while DoEvents pumps this thread's messages, which is how the worker's
    /// events reach the form; after 60 seconds the Assert fails with "timed out".
    /// </summary>
    private static void WaitFor(Func<bool> done)
    {
      DateTime end = DateTime.Now.AddSeconds(60);
      while (!done())
      {
        Assert.True(DateTime.Now < end, "timed out");
        Application.DoEvents();
        Thread.Sleep(10);
      }
    }

    /// <summary>
    /// Clicks Start, then waits for the tree to fill; gives every node's full path, sorted.
    /// </summary>
    private static List<string> Count(MainForm form, Action whileRunning = null)
    {
      // The indexer finds controls by name among the form's direct children.
      TreeView tree = (TreeView)form.Controls["treeViewFolder"];
      ((Button)form.Controls["buttonStart"]).PerformClick();
      // whileRunning acts right after the click, before any message is pumped, so the run is still
      // busy.
      if (whileRunning != null)
        whileRunning();
      // The wait ends at the first node, so the result is whatever the tree holds at that moment.
      WaitFor(() => tree.Nodes.Count > 0);
      List<string> paths = new List<string>();
      AddPaths(tree.Nodes, paths);
      // Ordinal sorting makes the order independent of culture and of the order the nodes were
      // added.
      paths.Sort(StringComparer.Ordinal);
      return paths;
    }

    private static void AddPaths(TreeNodeCollection nodes, List<string> paths)
    {
      foreach (TreeNode tn in nodes)
      {
        // FullPath joins labels with the tree's separator, which the expected strings take to be a
        // backslash.
        paths.Add(tn.FullPath);
        AddPaths(tn.Nodes, paths);
      }
    }

    private static string Folder(string name, int pages)
    {
      // Builds a label as the tree shows it, pluralised above one page; for example ("sub", 4)
      // gives "sub" then the spaces and "<4 pages>".
      return name + "      <" + pages + " page" + (pages > 1 ? "s" : "") + ">";
    }

    [Fact]
    public void ProgramMainOpensThePagesCountWindow()
    {
      Save("", "");
      OnUi(() =>
      {
        string title = null;
        int iconWidth = 0;
        EventHandler idle = null;
        // Runs once the loop inside Main goes idle, records the title and icon width and closes
        // the window; it unhooks itself first so later idle events skip it.
        idle = (s, e) =>
        {
          Application.Idle -= idle;
          Form form = Application.OpenForms[0];
          title = form.Text;
          iconWidth = form.Icon.Width;
          form.Close();
        };
        Application.Idle += idle;
        // Invoke returns only when Main does, so the asserts below see what the idle handler
        // recorded.
        typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
        Assert.Equal("Pages Count", title);
        Assert.Equal(16, iconWidth);
      });
    }

    [Fact]
    public void StartIsEnabledOnlyWhileTheTextNamesAnExistingFolder()
    {
      Save("", "");
      OnUi(() =>
      {
        using (MainForm form = Open())
        {
          // Text is set and Enabled read at once, so the button must follow each change of the
          // text immediately.
          Func<string, bool> enabledFor = s =>
          {
            form.Controls["textBoxInput"].Text = s;
            return form.Controls["buttonStart"].Enabled;
          };
          string dir = Samples.Folder();
          Assert.False(enabledFor("  "));
          Assert.False(enabledFor(Path.Combine(dir, "missing")));
          // A trailing space after an existing folder still enables Start, while blank text and a
          // missing folder do not.
          Assert.True(enabledFor(dir + " "));
        }
      });
    }

    [Fact]
    public void CountShowsTheTotalOfEveryFolderWithPages()
    {
      string dir = Samples.Folder();
      Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
      Directory.CreateDirectory(Path.Combine(dir, "one"));
      Directory.CreateDirectory(Path.Combine(dir, "empty"));
      Samples.Pdf(Path.Combine(dir, "report.pdf"), 3, "Report");
      File.WriteAllText(Path.Combine(dir, "broken.pdf"), "no PDF");
      File.WriteAllText(Path.Combine(dir, "notes.txt"), "not counted");
      File.WriteAllBytes(Path.Combine(dir, "sub", "scan.tif"), Samples.Tiff(false, 2, 1));
      Samples.Pdf(Path.Combine(dir, "sub", "deeper", "letter.pdf"), 2, "Letter");
      File.WriteAllBytes(Path.Combine(dir, "one", "photo.png"), new byte[] { 1, 2, 3 });
      Save(dir, "");
      // The expected labels make the root total 9: 4 under sub (2 from the TIFF, 2 in deeper), 1
      // under one, and 4 from the root's own files, of which report.pdf gives 3.
      string root = Folder(Path.GetFileName(dir), 9);
      OnUi(() =>
      {
        using (MainForm form = Open())
        {
          // Sub-folders sit beneath their parent, and the folder named empty gets no node.
          Assert.Equal(new List<string>
          {
            root,
            root + "\\" + Folder("one", 1),
            root + "\\" + Folder("sub", 4),
            root + "\\" + Folder("sub", 4) + "\\" + Folder("deeper", 2),
          }, Count(form));
        }
      });
    }

    /// <summary>
    /// A third click before the stopped run has completed starts no second run beside it.
    /// </summary>
    [Fact]
    public void TheSecondClickStopsARunningCount()
    {
      string dir = Samples.Folder();
      string pdf = Samples.Pdf(Path.Combine(dir, "0.pdf"), 1, "Page");
      // 400 one-page copies keep the run busy long enough for the clicks to land midway; a full
      // run labels the root with 400 pages.
      for (int i = 1; i < 400; i++)
        File.Copy(pdf, Path.Combine(dir, i + ".pdf"));
      Save(dir, "");
      string all = Folder(Path.GetFileName(dir), 400);
      OnUi(() =>
      {
        using (MainForm form = Open())
        {
          Button start = (Button)form.Controls["buttonStart"];
          string stopped = Count(form, () =>
          {
            Assert.True(form.inWork);
            // Both clicks run before any message is pumped, so inWork being false afterwards shows
            // that stopping clears it at once and the third click started nothing.
            start.PerformClick();
            start.PerformClick();
            Assert.False(form.inWork);
          })[0];
          // The stopped run shows a partial total.
          Assert.NotEqual(all, stopped);
          Assert.False(form.inWork);
          // A fresh Start after the stop must reach the full 400.
          Assert.Equal(all, Count(form)[0]);
        }
      });
    }

    [Fact]
    public void AScanThatFailsShowsItsErrorAndTheNextStartCounts()
    {
      string dir = Samples.Folder();
      Save(dir, "");
      OnUi(() =>
      {
        using (MainForm form = Open())
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
        {
          // Deleting the folder after the window has opened leaves Start enabled, so it is the
          // scan that fails.
          Directory.Delete(dir);
          List<string> shown = new List<string>();
          timer.Interval = 50;
          // Ticks on the UI thread while WaitFor pumps, so it sees the box the form opens; any
          // open form other than the window is taken as that box, and its title is recorded before
          // it is closed.
          timer.Tick += (s, e) =>
          {
            foreach (Form f in Application.OpenForms)
            {
              if (f != form)
              {
                shown.Add(f.Text);
                f.Close();
                return;
              }
            }
          };
          timer.Start();
          ((Button)form.Controls["buttonStart"]).PerformClick();
          WaitFor(() => shown.Count > 0);
          // Exactly one box, titled like the window.
          Assert.Equal(new List<string> { "Pages Count" }, shown);
          Assert.False(form.inWork);
          // A failed run leaves the form idle and the tree empty.
          Assert.Equal(0, ((TreeView)form.Controls["treeViewFolder"]).Nodes.Count);

          // With the folder back and holding a 2-page PDF, the same window counts normally.
          Directory.CreateDirectory(dir);
          Samples.Pdf(Path.Combine(dir, "back.pdf"), 2, "Back");
          Assert.Equal(new List<string> { Folder(Path.GetFileName(dir), 2) }, Count(form));
        }
      });
    }

    [Fact]
    public void ClosingSavesFolderAndPositionAndTheNextWindowRestoresThem()
    {
      string dir = Samples.Folder();
      Save("", "");
      OnUi(() =>
      {
        using (MainForm form = Open())
        {
          form.Controls["textBoxInput"].Text = dir;
          form.Location = new Point(40, 50);
          // Closing stores the changed text and location; the using then disposes of the closed
          // form.
          form.Close();
        }
        // A new window must read both back.
        using (MainForm form = Open())
        {
          Assert.Equal(dir, form.Controls["textBoxInput"].Text);
          Assert.Equal(new Point(40, 50), form.Location);
        }
      });
    }

    /// <summary>
    /// Each position is one the window must not apply: an extra part, a non-numeric part, a
    /// negative x, or a y of 5000 beyond the screen; the test checks only that the window does not
    /// land on that point.
    /// </summary>
    [Theory]
    [InlineData("40 50 60", 40, 50)]
    [InlineData("40 y50", 40, 50)]
    [InlineData("-40 50", -40, 50)]
    [InlineData("40 5000", 40, 5000)]
    public void AMalformedOrOffScreenPositionIsNotTaken(string position, int x, int y)
    {
      Save("", position);
      OnUi(() =>
      {
        using (MainForm form = Open())
        {
          Assert.NotEqual(new Point(x, y), form.Location);
        }
      });
    }
  }
}
