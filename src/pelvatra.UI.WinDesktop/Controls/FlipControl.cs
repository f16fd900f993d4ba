using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace pelvatra.UI.WinDesktop.Controls
{
    /// <summary>
    /// A card with two sides: its Content is the front, BackContent the back.
    /// </summary>
    public class FlipControl : ContentControl
    {
        private object frontContent;

        public object BackContent { get; set; }

        public bool IsFlipped { get; private set; }

        public void Flip()
        {
            FastFlip();
            // Swaps the content first, then fades it in from transparent.
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
        }

        public void FastFlip()
        {
            // The front is captured only when turning to the back. Flipping back restores that
            // captured object, not whatever Content held while flipped.
            if (!IsFlipped)
            {
                frontContent = Content;
            }
            IsFlipped = !IsFlipped;
            Content = IsFlipped ? BackContent : frontContent;
        }
    }
}
