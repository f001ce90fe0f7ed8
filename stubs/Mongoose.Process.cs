// Stand-in for the host SDK's Mongoose.Process: the processor base that the host runs.
using Mongoose.Common;
using Mongoose.Common.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading;

namespace Mongoose.Process
{
    public interface ILongRunningProcess
    {
    }

    public abstract class Processor : IValidatableObject, IDisposable
    {
        private readonly ManualResetEvent _cancel = new ManualResetEvent(false);

        protected IProcessorValueDataSource ProcessorValueSource { get; set; } = MongooseObjectFactory.Current.GetInstance<IProcessorValueDataSource>();

        protected bool IsCancellationRequested
        {
            get { return _cancel.WaitOne(0); }
        }

        protected abstract IEnumerable<Prompt> Execute_Subclass();

        public IEnumerable<Prompt> Execute()
        {
            return Execute_Subclass();
        }

        public void Cancel()
        {
            _cancel.Set();
        }

        protected void NoBusyWait(int milliseconds)
        {
            _cancel.WaitOne(milliseconds);
        }

        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            yield break;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
