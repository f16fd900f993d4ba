/*
 * Displays one display item as a tile. The tile shows the item's image file and keeps a flip
 * control on the side that the item says is in view. When the DataContext changes, the tile moves
 * its PropertyChanged subscription to the new item and loads that item's image. Images are decoded
 * at 200 by 200 on a worker thread, frozen, and stored in a cache shared by all tiles, so recycled
 * tiles can reuse them without decoding again. The result is always applied to the Image on its
 * dispatcher through SetImageSource.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

using pelvatra.Core.ViewModels.DisplayItems;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

using MvvmCross.Core.ViewModels;
using System;

namespace pelvatra.UI.WinDesktop.Controls
{
    /// <summary>
    /// Interaction logic for ModelControl.xaml
    /// </summary>
    public partial class ModelControl : UserControl
    {
        /// <summary>
        /// Cached decode result for one file. Being a struct, it is copied by value into and out of
        /// the cache.
        /// </summary>
        struct ImageData
        {
            public BitmapImage bitmap;
            public FormatConvertedBitmap convertedBitmap;
            public bool isGrayScaled;
        }
        /// <summary>
        /// Static, so all tiles share it. Keys are file paths, and access is guarded by locking the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<string, ImageData> imageCache = new Dictionary<string, ImageData>();
        private Image bundleImage;
        private DataBundleDisplayItem bundleDisplayItem;
        private string imageFilePath = string.Empty;
        private ImageData imageData;
        /// <summary>
        /// Guards imageFilePath and imageData, which are written on the worker thread in
        /// LoadImageFromFileAsync and read on the UI thread.
        /// </summary>
        private object imageMutex = new object();

        public ModelControl()
        {
            InitializeComponent();
            this.DataContextChanged += async (o, e) =>
            {
                if (bundleDisplayItem != null)
                {
                    // Unsubscribing from the old item stops it from changing this tile after the
                    // tile is rebound to another item.
                    bundleDisplayItem.PropertyChanged -= OnPropertyChanged;
                }
                bundleDisplayItem = e.NewValue as DataBundleDisplayItem;
                // The image is cleared first, so a recycled tile does not show the previous item's
                // picture while the new one loads.
                bundleImage.Source = null;
                if (bundleDisplayItem != null)
                {
                    bundleDisplayItem.PropertyChanged += OnPropertyChanged;
                    // When IsFrontSideInView equals IsFlipped, the control is showing the wrong
                    // side. On rebind it uses FastFlip, whereas property changes use Flip.
                    if (bundleDisplayItem.IsFrontSideInView == flipControl.IsFlipped)
                    {
                        flipControl.FastFlip();
                    }
                    await DisplayImageAsync(bundleDisplayItem.ImageFile);
                }
            };
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // A left click runs BundleClickCommand and a right click runs
                // BundleRightClickCommand. Other buttons run nothing but are still marked handled.
                bundleDisplayItem.BundleClickCommand.Execute(null);
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                bundleDisplayItem.BundleRightClickCommand.Execute(null);
            }
            e.Handled = true;
        }

        private async Task DisplayImageAsync(string imageFile)
        {
            ImageData cachedData;
            bool isCached;
            lock (imageCache)
            {
                isCached = imageCache.TryGetValue(imageFile, out cachedData);
            }
            if (isCached)
            {
                lock (imageMutex)
                {
                    imageFilePath = imageFile;
                    imageData = cachedData;
                }
                // A cached entry is used directly unless it is flagged isGrayScaled, in which case
                // the file is decoded again.
                if (!imageData.isGrayScaled)
                {
                    SetImageSource();
                }
                else
                {
                    await LoadImageFromFileAsync(imageFile);
                }
            }
            else
            {
                await LoadImageFromFileAsync(imageFile);
            }
        }


        async Task LoadImageFromFileAsync(string imageFile)
        {
            // Decoding happens on the thread pool so it does not block the UI thread.
            await Task.Run(async () =>
            {
                if (File.Exists(imageFile))
                {
                    lock (imageMutex)
                    {
                        imageFilePath = imageFile;
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(imageFile, UriKind.Absolute);
                        // Decoding at 200 by 200 keeps cached bitmaps small, since tiles are 210
                        // by 270.
                        bitmap.DecodePixelWidth = 200;
                        bitmap.DecodePixelHeight = 200;
                        bitmap.EndInit();
                        // Freezing lets these bitmaps be used on the UI thread although they were
                        // created on a worker thread.
                        bitmap.Freeze();
                        FormatConvertedBitmap convertedBitmap = new FormatConvertedBitmap();
                        convertedBitmap.BeginInit();
                        convertedBitmap.Source = bitmap;
                        // The destination format is the same as the source format. The converted
                        // bitmap is a second frozen copy that supplies Source, while the original
                        // supplies the opacity mask.
                        convertedBitmap.DestinationFormat = bitmap.Format;
                        convertedBitmap.EndInit();
                        convertedBitmap.Freeze();
                        imageData.isGrayScaled = false;
                        imageData.bitmap = bitmap;
                        imageData.convertedBitmap = convertedBitmap;
                        lock (imageCache)
                        {
                            // Any entry for this path is replaced with the freshly decoded one.
                            if (imageCache.ContainsKey(imageFile))
                            {
                                imageCache.Remove(imageFile);
                            }

                            imageCache.Add(imageFile, imageData);
                        }
                    }
                }
                else
                {
                    lock (imageMutex)
                    {
                        // A missing file resets the data to empty, so SetImageSource clears the
                        // image.
                        imageData = new ImageData();
                    }
                }

                // Applying the image is queued on the Image's dispatcher at ContextIdle priority,
                // after higher-priority work.
                await bundleImage.Dispatcher.InvokeAsync(SetImageSource, DispatcherPriority.ContextIdle);
            });
        }

        private void bundleImage_Initialized(object sender, EventArgs e)
        {
            bundleImage = (Image)sender;
        }

        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty PropertyName means all properties changed, so every branch treats it as a
            // match. The image reloads only when the path differs from the one loaded.
            if ((e.PropertyName == "ImageFile" || e.PropertyName == string.Empty) && imageFilePath != bundleDisplayItem.ImageFile)
            {
                await DisplayImageAsync(bundleDisplayItem.ImageFile);
            }
            else if ((e.PropertyName == "IsEnabled" || e.PropertyName == string.Empty) && imageData.isGrayScaled)
            {
                await DisplayImageAsync(bundleDisplayItem.ImageFile);
            }

            // Flips only when the shown side disagrees with IsFrontSideInView.
            if ((e.PropertyName == "IsFrontSideInView" || e.PropertyName == string.Empty) &&
                (bundleDisplayItem.IsFrontSideInView && flipControl.IsFlipped ||
                (!bundleDisplayItem.IsFrontSideInView && !flipControl.IsFlipped)))
            {
                flipControl.Flip();
            }
        }

        private void SetImageSource()
        {
            if (imageData.convertedBitmap != null && imageData.bitmap != null)
            {
                lock (imageMutex)
                {
                    // The original bitmap is used as an opacity mask, so its alpha shapes what is
                    // drawn from the converted bitmap.
                    bundleImage.OpacityMask = new ImageBrush(imageData.bitmap);
                    bundleImage.Source = imageData.convertedBitmap;
                }
            }
            else
            {
                // If either bitmap is missing, both the mask and the source are cleared.
                bundleImage.OpacityMask = null;
                bundleImage.Source = null;
            }
        }
    }
}
