// Stand-in for PixelLab.Wpf (animating WPF panels), written from its callers in this solution
// (not the vendor's code). A tile panel whose children glide to their places: each frame a child
// is pulled toward its tile by Attraction and slowed by Dampening; Variation gives every child a
// slightly different pull.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PixelLab.Wpf
{
    public abstract class AnimatingPanel : Panel
    {
        public static readonly DependencyProperty AttractionProperty = DependencyProperty.RegisterAttached("Attraction", typeof(double), typeof(AnimatingPanel),
            new FrameworkPropertyMetadata(2d, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty DampeningProperty = DependencyProperty.RegisterAttached("Dampening", typeof(double), typeof(AnimatingPanel),
            new FrameworkPropertyMetadata(0.2d, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty VariationProperty = DependencyProperty.RegisterAttached("Variation", typeof(double), typeof(AnimatingPanel),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.Inherits));

        private readonly Dictionary<UIElement, Motion> motions = new Dictionary<UIElement, Motion>();
        private readonly Random random = new Random();
        private TimeSpan lastFrame;
        private bool animating;

        /// <summary>Places a child: it starts where it was (or at its target when new) and moves there frame by frame.</summary>
        protected void ArrangeChild(UIElement child, Rect target)
        {
            Motion motion;
            if (!motions.TryGetValue(child, out motion))
            {
                motion = new Motion { Position = target.Location, Pull = 1 + (random.NextDouble() - 0.5) * (double)GetValue(VariationProperty) * 0.5 };
                motions.Add(child, motion);
                child.RenderTransform = motion.Offset;
            }
            motion.Target = target.Location;
            child.Arrange(new Rect(target.Size));
            motion.Offset.X = motion.Position.X;
            motion.Offset.Y = motion.Position.Y;
            if (!animating && motion.Position != motion.Target)
            {
                animating = true;
                lastFrame = TimeSpan.Zero;
                CompositionTarget.Rendering += OnRendering;
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            UIElement removed = visualRemoved as UIElement;
            if (removed != null)
                motions.Remove(removed);
        }

        private void OnRendering(object sender, EventArgs e)
        {
            TimeSpan now = ((RenderingEventArgs)e).RenderingTime;
            double seconds = lastFrame == TimeSpan.Zero ? 1d / 60 : Math.Min(0.1, (now - lastFrame).TotalSeconds);
            lastFrame = now;
            if (seconds <= 0)
                return;

            double attraction = (double)GetValue(AttractionProperty);
            double dampening = Math.Max(0, Math.Min(1, (double)GetValue(DampeningProperty)));
            bool moving = false;
            foreach (KeyValuePair<UIElement, Motion> pair in motions)
            {
                Motion motion = pair.Value;
                Vector pull = (motion.Target - motion.Position) * attraction * motion.Pull;
                motion.Velocity = (motion.Velocity + pull * seconds) * (1 - dampening);
                motion.Position += motion.Velocity * seconds * 60;
                if ((motion.Target - motion.Position).Length < 0.5 && motion.Velocity.Length < 0.5)
                {
                    motion.Position = motion.Target;
                    motion.Velocity = new Vector();
                }
                else
                {
                    moving = true;
                }
                motion.Offset.X = motion.Position.X;
                motion.Offset.Y = motion.Position.Y;
            }
            if (!moving)
            {
                CompositionTarget.Rendering -= OnRendering;
                animating = false;
            }
        }

        private sealed class Motion
        {
            public readonly TranslateTransform Offset = new TranslateTransform();
            public Point Position;
            public Point Target;
            public Vector Velocity;
            public double Pull;
        }
    }

    /// <summary>Lays its children out as ItemWidth x ItemHeight tiles, row by row.</summary>
    public class AnimatingTilePanel : AnimatingPanel
    {
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.RegisterAttached("ItemWidth", typeof(double), typeof(AnimatingTilePanel),
            new FrameworkPropertyMetadata(50d, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.RegisterAttached("ItemHeight", typeof(double), typeof(AnimatingTilePanel),
            new FrameworkPropertyMetadata(50d, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static double GetItemWidth(DependencyObject element)
        {
            return (double)element.GetValue(ItemWidthProperty);
        }

        public static void SetItemWidth(DependencyObject element, double value)
        {
            element.SetValue(ItemWidthProperty, value);
        }

        public static double GetItemHeight(DependencyObject element)
        {
            return (double)element.GetValue(ItemHeightProperty);
        }

        public static void SetItemHeight(DependencyObject element, double value)
        {
            element.SetValue(ItemHeightProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size tile = new Size(GetItemWidth(this), GetItemHeight(this));
            foreach (UIElement child in InternalChildren)
                child.Measure(tile);
            int columns = Columns(availableSize.Width, tile.Width);
            int rows = (InternalChildren.Count + columns - 1) / columns;
            return new Size(double.IsInfinity(availableSize.Width) ? columns * tile.Width : availableSize.Width, rows * tile.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size tile = new Size(GetItemWidth(this), GetItemHeight(this));
            int columns = Columns(finalSize.Width, tile.Width);
            for (int i = 0; i < InternalChildren.Count; i++)
                ArrangeChild(InternalChildren[i], new Rect(new Point(i % columns * tile.Width, i / columns * tile.Height), tile));
            return finalSize;
        }

        private int Columns(double width, double tileWidth)
        {
            if (double.IsInfinity(width) || tileWidth <= 0)
                return Math.Max(1, InternalChildren.Count);
            return Math.Max(1, (int)(width / tileWidth));
        }
    }
}

namespace PixelLab.Common
{
    /// <summary>Keeps the namespace that MainWindow.PreviewAndDrag imports; no type of it is used.</summary>
    internal static class NamespaceDoc
    {
    }
}
