/*
 * Copies the checked part of a reader's node tree into a destination folder on background threads,
 * while a 100 ms dispatcher timer on the UI thread shows progress and the log. An optional
 * counting walk first totals files, folders and bytes; once it has been started, the counters show
 * remaining amounts and a percentage and time estimate appear. The copy worker waits until
 * counting holds the mutex and then takes the mutex itself, so counting always finishes before
 * copying begins. Workers write plain fields and queue log lines in pendingMessages under a lock,
 * and each timer tick reads them. Shutdown sets a flag that both walks check, then waits on the
 * same mutex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using SafeCP.Properties;
using SafeCP.Core;
using Win32 = Alphaleonis.Win32;

namespace SafeCP
{
	public partial class RecoverWindow : Window
	{
		/// <summary>
		/// Top-level nodes that both walks start from; a node whose IsChecked is explicitly false
		/// is pruned with its whole subtree.
		/// </summary>
		private Node[] Roots;
		private string destination;

		/// <summary>
		/// The counting walk fills filesCount, foldersCount and totalBytes, and the copy walk fills
		/// the processed counters; the timer shows either processed values or totals minus
		/// processed, depending on whether counting was started.
		/// </summary>
		private int filesCount;
		private int foldersCount;
		private long totalBytes;
		private int processedFilesCount;
		private int processedFoldersCount;
		/// <summary>
		/// Grows by a file's full length when it is skipped or fails before copying, and by each
		/// written chunk otherwise, so it tracks progress against totalBytes; totalTransferBytes
		/// counts only bytes actually written.
		/// </summary>
		private long totalProcessedBytes;
		
		/// <summary>
		/// Per-file outcomes: skipped for an existing target, error when the target cannot be moved
		/// aside or a stream cannot be opened, partial when the saved size differs from the source,
		/// success otherwise.
		/// </summary>
		private int skippedCount;
		private int errorCount;
		private int partialCount;
		private int successCount;
		private long totalTransferBytes;

		private string currentDirectoryText;
		/// <summary>
		/// The presented fields hold what the controls last showed, so a tick only touches a
		/// control on change; the counts start at -1 so the first tick that shows them always
		/// writes them.
		/// </summary>
		private string presentedDirectoryText = "";
		
		private string currentFileText;
		private string presentedFileText = "";

		private double currentFileProgress;
		/// <summary>
		/// Null while no file is being copied; set when a file's copy loop starts and cleared when
		/// the file is done.
		/// </summary>
		private DateTime? currentFileStartTime;
		
		private int presentedErrorCount = -1;
		private int presentedPartialCount = -1;
		private int presentedSkippedCount = -1;
		private int presentedSuccessCount = -1;

		private DispatcherTimer refreshTimer;
		private Stopwatch durationStopwatch;

		/// <summary>
		/// One 16 MiB buffer reused for every chunk of every file; only the copy worker touches it.
		/// </summary>
		private byte[] buffer;

		/// <summary>
		/// Lets consecutive messages about the same node share one header in the log.
		/// </summary>
		private Node previousMessageNode;
		private StringBuilder pendingMessages;

		private BackgroundWorker countingWorker;
		private BackgroundWorker copyWorker;

		private bool isFinishedCopying;
		/// <summary>
		/// Set only by Shutdown; both walks check it at each node and the copy loop checks it after
		/// each read.
		/// </summary>
		private bool shutdownRequested;

		/// <summary>
		/// Each worker holds the mutex for its whole run. countingStarted is set once counting owns
		/// the mutex and is never reset.
		/// </summary>
		private Mutex mutex;
		private ManualResetEvent countingStarted = new ManualResetEvent(false);

		/// <summary>
		/// The refresh timer starts at once, so ticks run before any worker exists; when startScan
		/// is true, counting begins immediately.
		/// </summary>
		internal RecoverWindow(DiskReader reader, bool startScan)
		{
			InitializeComponent();

			Roots = reader.Roots;

			refreshTimer = new DispatcherTimer();
			refreshTimer.Interval = TimeSpan.FromMilliseconds(100);
			refreshTimer.Tick += RefreshTimer_Tick;
			refreshTimer.Start();

			copyWorker = new BackgroundWorker();
			copyWorker.DoWork += CopyWorker_DoWork;

			durationStopwatch = new Stopwatch();

			buffer = new byte[16 * 1024 * 1024];

			pendingMessages = new StringBuilder();

			mutex = new Mutex();

			// The destination is pre-filled from the saved setting and falls back to the desktop
			// when that is null or empty.
			var destinationDirectory = Settings.Default.PreviousDestinationFolder;

			if (string.IsNullOrEmpty(destinationDirectory))
				destinationDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

			destinationTextBox.Text = destinationDirectory;

			if (startScan)
				StartDiscovery();
		}

		private void CountingWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			mutex.WaitOne();
			// Signalled only after the mutex is owned, so a copy worker waiting on this event
			// cannot take the mutex first.
			countingStarted.Set();

			try
			{
				AddMessage("Discovering files...");

				foreach (var root in Roots)
				{
					CountNode(root);
				}

				if (shutdownRequested)
					AddMessage("Cancelled file discovery");
				else
				{
					AddMessage(string.Format("Found {0} files [{1}]", filesCount, totalBytes.GetByteSizeText(false)));
					// Runs on the UI thread to read the button; the hint is skipped when the
					// button is disabled, such as once a transfer has started.
					Dispatcher.BeginInvoke(new Action(() =>
					{
					    if (this.startButton.IsEnabled)
					    {
					        AddMessage("Verify destination folder and click 'Start Transfer'");
					    }
					}));
				}
			}
			catch (Exception ex)
			{
				App.ShowException(ex);
			}

			// Reached even after an exception, since the catch swallows it, so a waiting copy
			// worker or Shutdown is never left blocked.
			mutex.ReleaseMutex();
		}

		/// <summary>
		/// Depth-first count of the checked tree: files before subdirectories. A null IsChecked is
		/// walked like true. Children are loaded for the walk and unloaded again only if they were
		/// not loaded before, so the tree's loading state is left as it was found.
		/// </summary>
		private void CountNode(Node node)
		{
			if (shutdownRequested)
				return;

			if (node.IsChecked.HasValue && node.IsChecked.Value == false)
				return;

			if (node.IsDirectory)
			{
				currentDirectoryText = node.Path;

				++foldersCount;

				var wasLoaded = node.IsChildrenLoaded;
				node.EnsureChildrenLoaded();

				foreach (var file in node.Files)
				{
					CountNode(file);
				}

				foreach (var directory in node.Directories)
				{
					CountNode(directory);
				}

				if (!wasLoaded)
					node.EnsureChildrenUnloaded();

				currentDirectoryText = "";
			}
			else
			{
				++filesCount;
				totalBytes += node.Length;
			}
		}

		private void CopyWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The copy worker acquires the mutex and releases it on its own thread. This is
			// required because a Mutex is owned by the thread that acquired it. If counting was
			// started, the copy worker first waits until counting holds the mutex.
			if (countingWorker != null)
				countingStarted.WaitOne();
			mutex.WaitOne();

			try
			{
				AddMessage("Starting file transfer to '" + destination + "'");
				
				// Started here rather than at window creation, so the duration, speed and estimate
				// exclude the counting phase.
				durationStopwatch.Start();

				foreach (var root in Roots)
				{
					CopyNode(root);
				}

				if (!shutdownRequested)
				{
					// Left false on cancellation, so the completion dialog in the timer tick
					// appears only for a full run.
					isFinishedCopying = true;
					AddMessage("Transfer completed");
				}

				durationStopwatch.Stop();
			}
			catch (Exception ex)
			{
				App.ShowException(ex);
			}

			mutex.ReleaseMutex();
		}

		/// <summary>
		/// Copies one checked node, setting the status texts the timer shows; a folder counts as
		/// processed only after its whole subtree is done.
		/// </summary>
		private void CopyNode(Node node)
		{
			if (shutdownRequested)
				return;

			if (node.IsChecked.HasValue && node.IsChecked.Value == false)
				return;

			// Slashes are trimmed from RawPath so Combine appends it below the destination, e.g.
			// destination D:\out and RawPath \docs\a.txt give D:\out\docs\a.txt.
			var targetPath = Alphaleonis.Win32.Filesystem.Path.Combine(new string[] { destination, node.RawPath.Trim(new char[] { '/', '\\' }) });

			if (node.IsDirectory)
			{
				currentDirectoryText = node.Path;

				CopyDirectory(node, targetPath);

				++processedFoldersCount;

				currentDirectoryText = "";
				currentFileText = "";
			}
			else
			{
				currentFileText = node.Name;

				CopyFile(node, targetPath);

				++processedFilesCount;
			}
		}

		/// <summary>
		/// Creates the target folder and copies the source timestamps onto it, then recurses into
		/// files and then subfolders. If the folder still does not exist, nothing below it is
		/// copied. Each timestamp is tried separately, and failures are joined into one message
		/// such as "create|access".
		/// </summary>
		private void CopyDirectory(Node node, string target)
		{
			if (!Win32.Filesystem.Directory.Exists(target))
				FilesystemHelpers.TryCreateDirectory(target);

			if (!Win32.Filesystem.Directory.Exists(target))
			{
				AddMessage("Could not create directory", node);
				return;
			}
			
			var timestampErrors = new List<string>();
            
			try
			{
				Win32.Filesystem.Directory.SetCreationTimeUtc(target, node.CreatedTimeStamp);
			}
			catch (Exception)
			{
				timestampErrors.Add("create");
			}

			try
			{
				Win32.Filesystem.Directory.SetLastWriteTimeUtc(target, node.ModifiedTimeStamp);
			}
			catch (Exception)
			{
				timestampErrors.Add("modify");
			}

			try
			{
				Win32.Filesystem.Directory.SetLastAccessTimeUtc(target, node.AccessedTimeStamp);
			}
			catch (Exception)
			{
				timestampErrors.Add("access");
			}

			if (timestampErrors.Count > 0)
				AddMessage("Error setting timestamps: " + string.Join("|", timestampErrors.ToArray()), node);

			// Same load-then-restore rule as in CountNode.
			var wasLoaded = node.IsChildrenLoaded;
			node.EnsureChildrenLoaded();

			foreach (var file in node.Files)
			{
				CopyNode(file);
			}

			foreach (var directory in node.Directories)
			{
				CopyNode(directory);
			}

			if (!wasLoaded)
				node.EnsureChildrenUnloaded();
		}

		/// <summary>
		/// Decides what to do with an existing target, then streams the source in chunks, checks
		/// the saved size and copies timestamps. With a 100-byte source: an existing 100-byte or
		/// 150-byte target is skipped, and a 40-byte target is renamed aside before copying. If the
		/// existing size cannot be read it stays -1, which is smaller than any length, so the
		/// rename path is taken.
		/// </summary>
		private void CopyFile(Node node, string target)
		{
			if (Win32.Filesystem.File.Exists(target))
			{
				long existingLength = -1;
				
				try
				{
				    existingLength = Win32.Filesystem.File.GetSize(target);
				}
				catch (Exception)
				{
					AddMessage("Error getting file size");
				}
				
				if (node.Length == existingLength)
				{
					++skippedCount;
					totalProcessedBytes += node.Length;

					AddMessage("Skipped existing file of equal size", node);
					return;
				}

				if (node.Length < existingLength)
				{
					++skippedCount;
					totalProcessedBytes += node.Length;

					AddMessage("Skipped existing file which was larger", node);
					return;
				}

				if (node.Length > existingLength)
				{
					var suffix = "[EXISTING-" + Guid.NewGuid().ToString() + "]";

					AddMessage("Renamed existing file by adding '" + suffix + "'", node);

					FilesystemHelpers.TryFileMove(target, FilesystemHelpers.AppendBeforeFileExtension(target, suffix));

					// If the move did not take the old file away, the file counts as an error and
					// the existing target is left untouched.
					if (Win32.Filesystem.File.Exists(target))
					{
						++errorCount;
						totalProcessedBytes += node.Length;

						AddMessage("Error renaming existing file", node);
						return;
					}
				}
			}

			Stream reader = null;
			Stream writer = null;

			try
			{
				reader = node.OpenStream();

				// A null stream is handled like an exception from OpenStream.
				if (reader == null)
					throw new Exception();
			}
			catch (Exception)
			{
				++errorCount;
				totalProcessedBytes += node.Length;

				AddMessage("Could not open source stream", node);
				return;
			}

			try
			{
				writer = Win32.Filesystem.File.Create(target);
			}
			catch (Exception)
			{
				++errorCount;
				totalProcessedBytes += node.Length;

				AddMessage("Could not open target stream", node);
			}

			// Writer is null only when Create failed, which was already counted; the open source
			// stream is closed before leaving.
			if (writer == null)
			{
				try
				{
					reader.Dispose();
				}
				catch (Exception)
				{
					AddMessage("Read stream dispose failed", node);
				}
				reader = null;
				return;
			}

			long position = 0;

			currentFileStartTime = DateTime.Now;
			currentFileProgress = 0;

			// Reads at most one buffer per pass, e.g. a 40 MiB source takes 16, 16 and 8 MiB. An
			// empty source skips the loop, leaving an empty file whose size matches, so it counts
			// as success.
			while (position < reader.Length)
			{
				var bytesToRead = (int)Math.Min(buffer.Length, reader.Length - position);
				int bytesRead = 0;

				try
				{
					bytesRead = reader.Read(buffer, 0, bytesToRead);

					// A zero-byte read before the end, or a shutdown request, ends the loop like a
					// read error; the size check below then records the file as partial.
					if (bytesRead <= 0 || shutdownRequested)
						throw new Exception();
				}
				catch (Exception)
				{
					AddMessage(string.Format("Read error at position {0}", position), node);
					break;
				}

				try
				{
					writer.Write(buffer, 0, bytesRead);

					// Counters advance only after a successful write, so a failed write adds
					// nothing.
					position += bytesRead;
					totalTransferBytes += bytesRead;
					totalProcessedBytes += bytesRead;
				}
				catch (Exception)
				{
					AddMessage(string.Format("Write error at position {0}", position), node);
					break;
				}

				// Fraction from 0 to 1 read by the timer for the file bar.
				this.currentFileProgress = (reader.Length == 0 ? 0 : 1.0 * position / reader.Length);
			}

			if (position > reader.Length)
			{
				AddMessage("Position is beyond stream length");
				position = reader.Length;
			}

			// The writer is flushed and disposed before the saved size is read, so the size
			// reflects everything written.
			try
			{
				writer.Flush();
			}
			catch (Exception)
			{
				AddMessage("Write stream flush failed", node);
			}

			try
			{
				writer.Dispose();
			}
			catch (Exception)
			{
				AddMessage("Write stream dispose failed", node);
			}

			writer = null;

			try
			{
				reader.Dispose();
			}
			catch (Exception)
			{
				AddMessage("Read stream dispose failed", node);
			}

			reader = null;

			// Stays -1 when the size cannot be read, which never matches a node length, so such a
			// file counts as partial.
			var length = -1L;

			try
			{
				length = Win32.Filesystem.File.GetSize(target);
			}
			catch (Exception)
			{
				AddMessage("Could not get saved file size");
			}

			if (length == node.Length)
			{
				++successCount;
			}
			else
			{
				AddMessage("Saved file should be " + node.Length.GetByteSizeText(false) + " but was " + length.GetByteSizeText(false), node);

				++partialCount;
			}

			// Timestamps are set only after both streams are closed, so no later write to the
			// target changes them.
			var timestampErrors = new List<string>();

			try
			{
				Win32.Filesystem.File.SetCreationTimeUtc(target, node.CreatedTimeStamp);
			}
			catch (Exception)
			{
				timestampErrors.Add("create");
			}

			try
			{
				Win32.Filesystem.File.SetLastWriteTimeUtc(target, node.ModifiedTimeStamp);
			}
			catch (Exception)
			{
				timestampErrors.Add("modify");
			}

			try
			{
				Win32.Filesystem.File.SetLastAccessTimeUtc(target, node.AccessedTimeStamp);
			}
			catch (Exception)
			{
				timestampErrors.Add("access");
			}

			if (timestampErrors.Count > 0)
				AddMessage("Error setting timestamps: " + string.Join("|", timestampErrors.ToArray()), node);

			// Resetting here makes the timer show the file bar at 0 between files.
			currentFileStartTime = null;
			currentFileProgress = 0;
		}

		/// <summary>
		/// While copying, the user may keep the window open by answering No; otherwise Shutdown
		/// runs, which blocks until a busy worker has returned.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.copyWorker.IsBusy)
			{
				if (PresentationHelpers.ShowMessageBox(this, "Do you want to cancel the file transfer?", "Cancel file transfer", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
				{
					Shutdown();
				}
				else
				{
					e.Cancel = true;
				}
			}
			else
			{
				Shutdown();
			}
		}

		/// <summary>
		/// Start is enabled only for a destination that is not blank after trimming.
		/// </summary>
		private void DestinationTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (destinationTextBox.Text.Trim().Length == 0)
				startButton.IsEnabled = false;
			else
				startButton.IsEnabled = true;
		}

		private void FolderPickerButton_Click(object sender, RoutedEventArgs e)
		{
			// Wraps this window's handle so the folder dialog opens as its child; the handle is
			// released after the dialog closes.
			var window32 = new System.Windows.Forms.NativeWindow();
			window32.AssignHandle(new WindowInteropHelper(this).Handle);

			var fbd = new System.Windows.Forms.FolderBrowserDialog();
			fbd.SelectedPath = destinationTextBox.Text;
			fbd.ShowNewFolderButton = true;
			fbd.Description = "Select a destination folder";

			if (fbd.ShowDialog(window32) == System.Windows.Forms.DialogResult.OK)
			{
				destinationTextBox.Text = fbd.SelectedPath;
			}

			fbd.Dispose();
			window32.ReleaseHandle();
		}

		/// <summary>
		/// Without a prior count the user may start one (Yes), copy without totals (No) or abort
		/// (Cancel). A count started here still finishes first because of the mutex. The inputs are
		/// disabled before the copy starts, so the destination cannot change during a run and a
		/// second run cannot be started.
		/// </summary>
		private void StartButton_Click(object sender, RoutedEventArgs e)
		{
			if (countingWorker == null)
			{
				var r = PresentationHelpers.ShowMessageBox(this, "Do you want to scan directories to calculate transfer size?", "Discovery", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);

				if (r == MessageBoxResult.Yes)
					StartDiscovery();

				if (r == MessageBoxResult.Cancel)
					return;
			}

			var directory = destinationTextBox.Text;

			if (!Win32.Filesystem.Directory.Exists(directory))
			{
				try
				{
					Win32.Filesystem.Directory.CreateDirectory(directory);
				}
				catch (Exception)
				{
					AddMessage("Could not create destination directory '" + directory + "'");
				}
			}

			if (Win32.Filesystem.Directory.Exists(directory))
			{
				Settings.Default.PreviousDestinationFolder = directory;
				Settings.Default.Save();

				startButton.IsEnabled = false;
				folderPickerButton.IsEnabled = false;
				destinationTextBox.IsEnabled = false;

				destination = directory;
				copyWorker.RunWorkerAsync();
			}
			else
			{
				PresentationHelpers.ShowMessageBox(this, "Could not start the transfer", "Error");
			}
		}

		/// <summary>
		/// Called from both workers and the UI thread, so appends happen under the lock that the
		/// timer also takes. A node message first writes a header with the node's name and full
		/// path unless the previous message was about the same node. A message without a node
		/// resets the tracked node to null, so the next node message gets a fresh header.
		/// </summary>
		private void AddMessage(string message, Node node = null)
		{
			lock (pendingMessages)
			{
				if (node == null)
				{
					pendingMessages.AppendLine(string.Format("{0:G} - {1}", DateTime.Now, message));
				}
				else
				{
					if (!ReferenceEquals(previousMessageNode, node))
					{
						pendingMessages.AppendLine(string.Format("{0:G} - Processing '{1}'", DateTime.Now, node.Name));
						pendingMessages.AppendLine("        - Full Path: '" + node.Path + "'");
					}

					pendingMessages.AppendLine("        - " + message);
				}

				previousMessageNode = node;
			}
		}

		/// <summary>
		/// Runs on the UI thread every 100 ms, copying worker fields to controls and flushing
		/// queued log lines.
		/// </summary>
		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			if (countingWorker == null)
			{
				this.filesCountTextBlock.Text = string.Format("{0}", processedFilesCount);
				this.foldersCountTextBlock.Text = string.Format("{0}", processedFoldersCount);
				try
				{
					this.totalBytesTextBlock.Text = totalProcessedBytes.GetByteSizeText(false) ?? "";
				}
				catch (Exception)
				{
				}
			}
			else
			{
				this.filesCountTextBlock.Text = string.Format("{0}", Math.Max(filesCount - processedFilesCount, 0));
				this.foldersCountTextBlock.Text = string.Format("{0}", Math.Max(foldersCount - processedFoldersCount, 0));
				try
				{
					this.totalBytesTextBlock.Text = Math.Max(totalBytes - totalProcessedBytes, 0).GetByteSizeText(false) ?? "";
				}
				catch (Exception)
				{
				}
			}

			if (presentedDirectoryText != currentDirectoryText)
			{
				try
				{
					this.currentDirectoryTextBlock.Text = currentDirectoryText;
				}
				catch (Exception)
				{
				}
				presentedDirectoryText = currentDirectoryText;
			}

			if (presentedFileText != currentFileText)
			{
				try
				{
					this.currentFileTextBlock.Text = currentFileText;
				}
				catch (Exception)
				{
				}
				presentedFileText = currentFileText;
			}

			bool hasStarted = false;
			try
			{
				// Statistics appear only after the copy has run for over a second, so nothing is
				// shown while only counting runs.
				hasStarted = durationStopwatch.Elapsed.TotalSeconds > 1.0;
			}
			catch (Exception)
			{
			}
			if (hasStarted)
			{
				if (presentedErrorCount != errorCount)
				{
					this.errorCountTextBlock.Text = errorCount.ToString();
					presentedErrorCount = errorCount;
				}

				if (presentedPartialCount != partialCount)
				{
					this.partialCountTextBlock.Text = partialCount.ToString();
					presentedPartialCount = partialCount;
				}

				if (presentedSkippedCount != skippedCount)
				{
					this.skippedCountTextBlock.Text = skippedCount.ToString();
					presentedSkippedCount = skippedCount;
				}

				if (presentedSuccessCount != successCount)
				{
					this.successCountTextBlock.Text = successCount.ToString();
					presentedSuccessCount = successCount;
				}

				// Percentage and estimate need totals, so they appear only once counting has been
				// started. Estimate example: 30 s elapsed at 25% gives 30 × (4 − 1) = 90 s
				// remaining.
				if (countingWorker != null)
				{
					var progress = 0.0001;

					try
					{
						progress = 1.0 * totalProcessedBytes / totalBytes;
					}
					catch (Exception)
					{
					}

					try
					{
						this.mainProgressBar.Value = progress;
					}
					catch (Exception)
					{
					}

					try
					{
						this.progressTextBlock.Text = (progress < 1.0 ? string.Format("{0:0.0}%", progress * 100.0) : "100%");
					}
					catch (Exception)
					{
					}

					try
					{
						this.remainingTextBlock.Text = PresentationHelpers.TimeSpanToString(TimeSpan.FromSeconds(durationStopwatch.Elapsed.TotalSeconds * (1.0 / progress - 1.0)));
					}
					catch (Exception)
					{
					}
				}
				else
				{
					this.progressTextBlock.Text = "-";
					this.remainingTextBlock.Text = "-";
				}
				
				try
				{
				    this.durationTextBlock.Text = PresentationHelpers.TimeSpanToString(durationStopwatch.Elapsed);
				}
				catch (Exception)
				{
				}
				
				try
				{
				    this.copiedTextBlock.Text = totalTransferBytes.GetByteSizeText(false) ?? "";
				}
				catch (Exception)
				{
				}

				try
				{
					// Average speed over the whole copy, e.g. 200 MiB written in 10 s shows 20
					// MiB/s.
					this.speedTextBlock.Text = ((long)(1.0 * totalTransferBytes / durationStopwatch.Elapsed.TotalSeconds)).GetByteSizeText(false) + "/s";
				}
				catch (Exception)
				{
				}

				try
				{
					// The file bar moves only once a file has been copying for more than 0.25 s,
					// so short files do not make it flicker. A null start time means no file is in
					// progress, and the bar takes the reset value of 0.
					if (currentFileStartTime == null || (DateTime.Now - currentFileStartTime.Value).TotalSeconds > 0.25)
					{
						this.fileProgressBar.Value = currentFileProgress;
					}
				}
				catch (Exception)
				{
				}
			}

			// The append, scroll and clear happen under one lock, so a line added by a worker
			// cannot slip in between display and clear and be lost.
			lock (pendingMessages)
			{
				try
				{
					messagesTextBox.AppendText(pendingMessages.ToString());
				}
				catch (Exception)
				{
				}
				try
				{
					if (pendingMessages.Length > 0)
					{
						if (autoscrollCheckBox.IsChecked.HasValue && autoscrollCheckBox.IsChecked.Value)
							messagesTextBox.ScrollToEnd();
					}
				}
				catch (Exception)
				{
				}
				try
				{
					pendingMessages.Clear();
				}
				catch (Exception)
				{
				}
			}

			// Stopping the timer here means the completion dialog is shown only once.
			if (isFinishedCopying)
			{
				try
				{
					fileProgressBar.Value = 0;
				}
				catch (Exception)
				{
				}
				try
				{
					mainProgressBar.Value = 0;
				}
				catch (Exception)
				{
				}
				try
				{
					refreshTimer.Stop();
				}
				catch (Exception)
				{
				}
				try
				{
					PresentationHelpers.ShowMessageBox(this, "Transfer completed successfully", "Done", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// After the flag is set, taking and releasing the mutex blocks the UI thread until the
		/// worker holding it returns; the walks stop soon because they check the flag at each node
		/// and after each read.
		/// </summary>
		private void Shutdown()
		{
			shutdownRequested = true;

			if ((countingWorker != null && countingWorker.IsBusy) || (copyWorker != null && copyWorker.IsBusy))
			{
				mutex.WaitOne();
				mutex.ReleaseMutex();
			}

			refreshTimer.Stop();
		}

		private void AutoscrollCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// The text box can still be null if this handler runs before the window's named
			// controls are assigned.
			if (messagesTextBox != null)
				messagesTextBox.ScrollToEnd();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// A new worker is made for each call; a non-null countingWorker is what switches the timer
		/// to remaining-amount mode and makes the copy worker wait for counting.
		/// </summary>
		private void StartDiscovery()
		{
			countingWorker = new BackgroundWorker();
			countingWorker.DoWork += CountingWorker_DoWork;
			countingWorker.RunWorkerAsync();
		}
	}
}
