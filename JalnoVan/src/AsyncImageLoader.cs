/*
 * Loads one image at a time on a BackgroundWorker, reading it from a cache directory when a file
 * for it exists and otherwise downloading it there first. LoadImageAsync hands the URL to OnDoWork
 * on a pool thread. OnRunWorkerCompleted then wraps the error, the cancellation flag and the
 * ImageLoadResult into LoadCompleted, which BackgroundWorker raises on the starting thread when
 * that thread has a synchronization context, as the Windows Forms UI thread does. Cache files are
 * named by the URL's last path segment, so IsImageCached, GetCachedImage and the worker all find
 * the same file.
 */
using System;
using System.Net;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace JalnoVan
{
    /// <summary>
    /// 异步图片加载器（支持缓存）
    /// </summary>
    public class AsyncImageLoader
    {
        /// <summary>
        /// A single worker means at most one load runs at a time.
        /// </summary>
        private BackgroundWorker _worker;
        private string _cachePath;

        /// <summary>
        /// 下载完成事件
        /// </summary>
        public event EventHandler<ImageLoadCompletedEventArgs> LoadCompleted;

        /// <summary>
        /// 下载进度更新事件
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;

        /// <summary>
        /// 初始化加载器
        /// </summary>
        /// <param name="cacheDirectory">缓存目录（可选）</param>
        public AsyncImageLoader(string cacheDirectory = null)
        {
            // Without an argument, the cache sits under the user's local application data;
            // CreateDirectory does nothing if the folder already exists.
            _cachePath = cacheDirectory ?? Path.Combine(Application.LocalUserAppDataPath, "ImageCache");
            Directory.CreateDirectory(_cachePath);

            InitializeWorker();
        }

        /// <summary>
        /// 初始化后台工作线程
        /// </summary>
        private void InitializeWorker()
        {
            _worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            _worker.DoWork += OnDoWork;
            _worker.ProgressChanged += OnProgressChanged;
            _worker.RunWorkerCompleted += OnRunWorkerCompleted;
        }

        /// <summary>
        /// 异步加载图片
        /// </summary>
        /// <param name="imageUrl">图片URL</param>
        public void LoadImageAsync(string imageUrl)
        {
            // Throws instead of queueing, so callers must wait for LoadCompleted before starting
            // the next load.
            if (_worker.IsBusy)
            {
                throw new InvalidOperationException("图片加载器正在执行任务，请等待当前任务完成");
            }

            _worker.RunWorkerAsync(imageUrl);
        }

        /// <summary>
        /// 取消加载
        /// </summary>
        public void CancelLoading()
        {
            if (_worker.IsBusy)
            {
                // CancelAsync only sets CancellationPending, and OnDoWork checks it once before
                // loading, so a request that arrives after that check lets the load finish.
                _worker.CancelAsync();
            }
        }

        /// <summary>
        /// 检查图片是否已缓存
        /// </summary>
        public bool IsImageCached(string imageUrl)
        {
            string cacheFile = GetCacheFilePath(imageUrl);
            return File.Exists(cacheFile);
        }

        /// <summary>
        /// 获取缓存的图片
        /// </summary>
        public Image GetCachedImage(string imageUrl)
        {
            string cacheFile = GetCacheFilePath(imageUrl);
            // Reads the file directly on the calling thread without the worker and returns null
            // when no file exists. The image is made from the file's bytes, so the file stays
            // unlocked and ClearCache can delete it.
            return File.Exists(cacheFile) ? Image.FromStream(new MemoryStream(File.ReadAllBytes(cacheFile))) : null;
        }

        /// <summary>
        /// 清除图片缓存
        /// </summary>
        public void ClearCache()
        {
            // Deletes everything and then recreates the folder, so later downloads still have
            // somewhere to write; it does nothing if the folder is already gone.
            if (Directory.Exists(_cachePath))
            {
                Directory.Delete(_cachePath, true);
                Directory.CreateDirectory(_cachePath);
            }
        }

        #region 私有方法

        private string GetCacheFilePath(string imageUrl)
        {
            // A URL ending in /img/logo.png maps to logo.png, so URLs that end in the same file
            // name share one cache file.
            string fileName = Path.GetFileName(imageUrl);
            return Path.Combine(_cachePath, fileName);
        }

        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            string imageUrl = e.Argument as string;
            string cacheFile = GetCacheFilePath(imageUrl);
            Image loadedImage = null;

            // The only cancellation check; once past this point, the cache read or download runs
            // to completion.
            if (_worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            bool wasCached = File.Exists(cacheFile);

            // 优先加载缓存
            if (wasCached)
            {
                loadedImage = GetCachedImage(imageUrl);
            }
            else
            {
                // 从网络下载
                using (WebClient client = new WebClient())
                {
                    // The download writes straight into the cache and the image is then read back
                    // from that file; a failed download or read sends its exception to
                    // OnRunWorkerCompleted as the worker's error.
                    client.DownloadFile(imageUrl, cacheFile);
                    loadedImage = GetCachedImage(imageUrl);
                }
            }

            // IsFromCache is true only when the file existed before this load, not when it was
            // just downloaded.
            e.Result = new ImageLoadResult
            {
                Image = loadedImage,
                ImageUrl = imageUrl,
                CacheFile = cacheFile,
                IsFromCache = wasCached && loadedImage != null
            };
        }

        /// <summary>
        /// Passes worker progress reports through unchanged, with the loader as sender.
        /// </summary>
        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            LoadProgressChanged?.Invoke(this, e);
        }

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised once per load, whether it succeeded, failed or was cancelled.
            LoadCompleted?.Invoke(this, new ImageLoadCompletedEventArgs
            {
                Error = e.Error,
                Cancelled = e.Cancelled,
                Result = e.Error == null && !e.Cancelled ? e.Result as ImageLoadResult : null
            });
        }

        #endregion
    }

    /// <summary>
    /// 图片加载结果
    /// </summary>
    public class ImageLoadResult
    {
        public Image Image { get; set; }
        public string ImageUrl { get; set; }
        public string CacheFile { get; set; }
        public bool IsFromCache { get; set; }
    }

    /// <summary>
    /// 加载完成事件参数
    /// </summary>
    public class ImageLoadCompletedEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool Cancelled { get; set; }
        public ImageLoadResult Result { get; set; }
    }
}
