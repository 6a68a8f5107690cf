/*
 * A point of a Bézier path: a position plus two direction handles, each with an undo-recorded,
 * change-notifying setter. Moving the position through Pos or MoveBy drags both handles by the
 * same delta, so their offsets from the point are kept. SetValuesRaw writes all three values
 * directly, with no undo record and no notification. A point flagged IsCalculatedPoint has no
 * handles: reading them throws, and Pos moves only the position.
 */
using MonitoredUndo;
using System;
using System.Windows;

namespace Animator.Model
{
    [Serializable]
    public class BezierPoint : ModelBase
    {
        private Point pos;
        private Point startDir;
        private Point endDir;
        /// <summary>
        /// While true, reading StartDir or EndDir throws, and Pos leaves the handles untouched.
        /// </summary>
        public bool IsCalculatedPoint;

        public BezierPoint()
        {
            this.IsCalculatedPoint = false;
        }

        public Point Pos
        {
            get
            {
                return this.pos;
            }
            set
            {
                if (pos == value)
                    return;
                
                double oldStartDirOffsetX = -10.0;
                double oldStartDirOffsetY = -10.0;
                double oldEndDirOffsetX = 10.0;
                double oldEndDirOffsetY = 10.0;
                Point oldPos = this.pos;
                // The offsets must be taken against the old position before it changes. Example:
                // pos (100,50) and StartDir (90,40) give an offset of (-10,-10); setting Pos to
                // (120,60) below then moves StartDir to (110,50).
                if (!this.IsCalculatedPoint)
                {
                    oldStartDirOffsetX = this.StartDir.X - oldPos.X;
                    oldStartDirOffsetY = this.StartDir.Y - oldPos.Y;
                    oldEndDirOffsetX = this.EndDir.X - oldPos.X;
                    oldEndDirOffsetY = this.EndDir.Y - oldPos.Y;
                }
                DefaultChangeFactory.OnChanging(this, "Pos", this.pos, value);
                this.pos = value;
                Point newPos = this.pos;
                if (!this.IsCalculatedPoint)
                {
                    // Each handle assignment goes through its own setter, so one Pos change
                    // records up to three undo changes, with the position's first.
                    this.StartDir = new Point(newPos.X + oldStartDirOffsetX, newPos.Y + oldStartDirOffsetY);
                    this.EndDir = new Point(newPos.X + oldEndDirOffsetX, newPos.Y + oldEndDirOffsetY);
                }
                this.FirePropertyChanged("Pos");
            }
        }

        public Point StartDir
        {
            get
            {
                if (this.IsCalculatedPoint)
                    throw new Exception("Intermediate Bézier values have no direction points.");
                return this.startDir;
            }
            set
            {
                if (this.startDir == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "StartDir", this.startDir, value);
                this.startDir = value;
                this.FirePropertyChanged("StartDir");
            }
        }

        public Point EndDir
        {
            get
            {
                if (this.IsCalculatedPoint)
                    throw new Exception("Intermediate Bézier values have no direction points.");
                return this.endDir;
            }
            set
            {
                if (this.endDir == value)
                    return;
                DefaultChangeFactory.OnChanging(this, "EndDir", this.endDir, value);
                this.endDir = value;
                this.FirePropertyChanged("EndDir");
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies the Point structs by value, so the clone's handles move
            // independently. The new Id also gives the clone a new IdExt through the ModelBase
            // setter.
            BezierPoint bezierPoint = (BezierPoint)this.MemberwiseClone();
            bezierPoint.Id = Guid.NewGuid();
            return bezierPoint;
        }

        public void MoveBy(double offsetX, double offsetY)
        {
            this.Pos = new Point(this.pos.X + offsetX, this.pos.Y + offsetY);
        }

        /// <summary>
        /// Mutates the fields in place, unlike Pos: there is no undo record, no PropertyChanged and
        /// no handle shift.
        /// </summary>
        public void SetValuesRaw(double posX, double posY, double startX, double startY, double endX, double endY)
        {
            this.pos.X = posX;
            this.pos.Y = posY;
            this.startDir.X = startX;
            this.startDir.Y = startY;
            this.endDir.X = endX;
            this.endDir.Y = endY;
        }
    }
}
