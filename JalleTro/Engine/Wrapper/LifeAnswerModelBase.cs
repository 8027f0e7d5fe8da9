/*
 * Base for one life in an answer model: its index, external id, status, name and icon, plus forms
 * of the generic type.
 */
using System.Collections.Generic;
using Common.Core.NHibernate;

namespace JalleTro.Engine.Wrapper
{
    public abstract class LifeAnswerModelBase<T> 
    {
        public abstract IList<T> Forms { get; set; }

        public int LifeIndex { get; set; }
        public string ExternalId { get; set; }
        public LifeStatusType LifeStatus { get; set; }
        public string FullName { get; set; }
        public string Icon { get; set; }
    }
}
