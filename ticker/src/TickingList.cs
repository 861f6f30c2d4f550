using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace ticker
{
    /// <summary>
    /// One piece of the strip. Its X is set by TickingList on each Draw, laid right after the
    /// piece before it.
    /// </summary>
    public abstract class TickingItem
    {
        public object Tag { get; set; }
        public string TagLink { get; set; }
        public float X { get; internal set; }
        public float Width { get; protected set; }
        public float Height { get; protected set; }
        /// <summary>
        /// Set when the content changed since the last Measure.
        /// </summary>
        internal bool NeedsMeasure = true;

        public abstract void Measure(Graphics g);
        public abstract void Draw(Graphics g, float lineHeight);
    }

    public class TickingText : TickingItem
    {
        private string _text;
        private readonly int _spacing;
        public Brush Brush;
        public Font Font;
        public string ToolTipTitle;
        public TickingItemType ItemType = TickingItemType.RssPost;

        /// <summary>
        /// spacing is the gap in pixels left after the text.
        /// </summary>
        public TickingText(string text, Brush brush, Font font, int spacing)
        {
            _text = text;
            Brush = brush;
            Font = font;
            _spacing = spacing;
        }

        /// <summary>
        /// Setting it from another thread only marks the item, which is measured again on the
        /// next Draw.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NeedsMeasure = true;
            }
        }

        public override void Measure(Graphics g)
        {
            var size = g.MeasureString(_text, Font);
            Width = size.Width + _spacing;
            Height = size.Height;
            NeedsMeasure = false;
        }

        public override void Draw(Graphics g, float lineHeight)
        {
            g.DrawString(_text, Font, Brush, X, 0);
        }
    }

    public class TickingImage : TickingItem
    {
        private readonly Image _image;

        public TickingImage(Image image)
        {
            _image = image;
        }

        public override void Measure(Graphics g)
        {
            Width = _image.Width + 4;
            Height = _image.Height;
            NeedsMeasure = false;
        }

        /// <summary>
        /// Centred on the height of the texts beside it.
        /// </summary>
        public override void Draw(Graphics g, float lineHeight)
        {
            g.DrawImage(_image, X + 2, (lineHeight - _image.Height) / 2);
        }
    }

    /// <summary>
    /// The items of one strip, in order from left to right. Items are laid one after the other
    /// from the first item's offset, which moves left as time passes. The list is locked on each
    /// use since quotes update texts from a worker thread.
    /// </summary>
    public class TickingList : IEnumerable<TickingItem>
    {
        private const float SpeedStep = 1.15f;
        private readonly List<TickingItem> _items = new List<TickingItem>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _lastDraw;
        private float _offset;
        private float _lineHeight;
        private float _secondsToScroll800PixelsPersistant = 16;

        public int TickingWidth;
        /// <summary>
        /// The speed in use, changed by hovering without touching the saved one.
        /// </summary>
        public float SecondsToScroll800Pixels = 16;

        /// <summary>
        /// The speed kept in the settings; setting it sets the speed in use too.
        /// </summary>
        public float SecondsToScroll800PixelsPersistant
        {
            get { return _secondsToScroll800PixelsPersistant; }
            set { _secondsToScroll800PixelsPersistant = SecondsToScroll800Pixels = value; }
        }

        public void Faster()
        {
            SecondsToScroll800PixelsPersistant = _secondsToScroll800PixelsPersistant / SpeedStep;
        }

        /// <summary>
        /// The hover slow-down passes true, which leaves the saved speed alone; otherwise the step
        /// is taken from the saved speed, not from the slowed one.
        /// </summary>
        public void Slower(bool fromHover)
        {
            if (fromHover)
                SecondsToScroll800Pixels *= SpeedStep;
            else
                SecondsToScroll800PixelsPersistant = _secondsToScroll800PixelsPersistant * SpeedStep;
        }

        public void SetSpeed(float secondsToScroll800Pixels, bool persist)
        {
            if (persist)
                SecondsToScroll800PixelsPersistant = secondsToScroll800Pixels;
            else
                SecondsToScroll800Pixels = secondsToScroll800Pixels;
        }

        /// <summary>
        /// True while the end of the last item is inside the strip, or the strip is empty.
        /// </summary>
        public bool ExpectMore
        {
            get
            {
                lock (_items)
                    return _offset + _items.Sum(i => i.Width) < TickingWidth;
            }
        }

        /// <summary>
        /// Measures the item and puts it after the last one, or at the right edge when the strip
        /// is empty.
        /// </summary>
        public void Add(Graphics g, TickingItem item)
        {
            item.Measure(g);
            lock (_items)
            {
                if (_items.Count == 0)
                    _offset = TickingWidth;
                _lineHeight = System.Math.Max(_lineHeight, item is TickingText ? item.Height : 0);
                item.X = _offset + _items.Sum(i => i.Width);
                _items.Add(item);
            }
        }

        /// <summary>
        /// Moves the strip left by the time since the last Draw at the current speed, draws the
        /// items in view and drops those gone past the left edge.
        /// </summary>
        public void Draw(Graphics g)
        {
            var now = _clock.Elapsed.TotalSeconds;
            var elapsed = now - _lastDraw;
            _lastDraw = now;
            lock (_items)
            {
                _offset -= (float)(elapsed * 800 / SecondsToScroll800Pixels);
                float x = _offset;
                foreach (var item in _items)
                {
                    if (item.NeedsMeasure)
                        item.Measure(g);
                    item.X = x;
                    if (x + item.Width > 0 && x < TickingWidth)
                        item.Draw(g, _lineHeight);
                    x += item.Width;
                }
                while (_items.Count > 0 && _items[0].X + _items[0].Width < 0)
                {
                    _offset += _items[0].Width;
                    _items.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Drags the strip by dx pixels.
        /// </summary>
        public void Move(int dx)
        {
            lock (_items)
                _offset += dx;
        }

        /// <summary>
        /// Drops the items that have not come into view yet.
        /// </summary>
        public void TrimPending()
        {
            lock (_items)
            {
                float x = _offset;
                int firstPending = 0;
                while (firstPending < _items.Count && x < TickingWidth)
                    x += _items[firstPending++].Width;
                _items.RemoveRange(firstPending, _items.Count - firstPending);
            }
        }

        /// <summary>
        /// The item under the point, or null.
        /// </summary>
        public TickingItem GetDrawableAt(int x, int y)
        {
            lock (_items)
                return _items.FirstOrDefault(i => x >= i.X && x < i.X + i.Width);
        }

        public IEnumerator<TickingItem> GetEnumerator()
        {
            lock (_items)
                return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
