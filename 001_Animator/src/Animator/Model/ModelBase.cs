/*
 * Base of the model types: a Guid identity plus a web-safe IdExt, which the effects use as the
 * HTML element id.
 */
using A5Model.Classes;
using A5Model.Model;
using Animator.Classes;
using MonitoredUndo;
using System;

namespace Animator.Model
{
    [Serializable]
    public class ModelBase : A5Model.Model.BindableBase
    {

        protected Guid id;
        private string idExt;

        public ModelBase()
        {
        }

        public Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                if (this.id == value)
                    return;
                this.id = value;
                // Each new Id issues a fresh IdExt from IdGenerator; the Id change itself is not
                // undo-recorded.
                this.IdExt = IdGenerator.GetNext('X');
                this.FirePropertyChanged("Id");
            }
        }

        public virtual string IdExt
        {
            get
            {
                return this.idExt;
            }
            set
            {
                if (this.idExt == value)
                    return;
                // The value is made web-safe before it is recorded and stored, although the
                // equality check above compares the raw value.
                string safeName = HtmlHelper.MakeWebSafeName(value);
                DefaultChangeFactory.OnChanging(this, "IdExt", this.idExt, safeName);
                this.idExt = safeName;
                this.FirePropertyChanged("IdExt");
            }
        }
    }
}
