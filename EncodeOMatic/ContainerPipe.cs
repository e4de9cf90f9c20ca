using System;
using System.Collections;

namespace EncodeOMatic
{
    /// <summary>
    /// Runs the input through a chain of pipes, which is set from its command line description.
    /// </summary>
    public class ContainerPipe : IInput, IOutput, IConfigurable, ICreated, IDependant, IPipeTranslate, IInvertible
    {
        /// <summary>
        /// Key for the only setting of this stage: the chain in the form PipeParser reads and
        /// writes.
        /// </summary>
        public const string sDescription = "description";

        private IInput mSource;
        private EventHandler mEventHandler;
        private IPipeFactory mFactory;

        /// <summary>
        /// The pipes of the chain, first to last; each one's Source is the one before it.
        /// </summary>
        private ArrayList mPipes;

        /// <summary>
        /// The end of the chain whose InputChanged this stage passes on: the last pipe, or the
        /// source when the chain is empty.
        /// </summary>
        private IInput mTail;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="factory">The factory that created this class.</param>
        public ContainerPipe( IPipeFactory factory )
        {
            mEventHandler = new EventHandler(SourceChanged);
            mPipes = new ArrayList();
            mFactory = factory;
        }

        /// <summary>
        /// Get the factory that created this class.
        /// </summary>
        public IPipeFactory GetFactory()
        {
            return mFactory;
        }

        /// <summary>
        /// Determines if a class has a source either directly or through other dependant classes.
        /// </summary>
        /// <param name="input">The other class to check for dependancy.</param>
        public bool HasSource(IInput input)
        {
            IDependant idSource = mSource as IDependant;
            return HasDirectSource(input) || (idSource != null && idSource.HasSource(input));
        }

        /// <summary>
        /// Determines if a class has another class as a direct source.
        /// </summary>
        /// <param name="input">The class to check whether or not it is a direct source.</param>
        public bool HasDirectSource(IInput input)
        {
            return mSource == input;
        }

        /// <summary>
        /// Invert this class
        /// </summary>
        /// <returns>A container on the same source holding the inverse of each pipe, last pipe
        /// first.</returns>
        public IInvertible Invert()
        {
            ArrayList inverted = new ArrayList();

            for ( int i = mPipes.Count - 1; i >= 0; i-- )
            {
                if ( !(mPipes[i] is IInvertible) )
                {
                    throw new Exception("ContainerPipe: " + PipeName(mPipes[i]) + " is not invertible.");
                }

                inverted.Add(((IInvertible) mPipes[i]).Invert());
            }

            ContainerPipe result = (ContainerPipe) new ContainerPipeFactory().Create();
            result.SetPipes(inverted);
            result.Source = Source;

            return result;
        }

        /// <summary>
        /// The input source.
        /// </summary>
        /// <remarks>Setting the source to null will disconnect the pipe.</remarks>
        public IInput Source
        {
            get { return mSource; }
            set
            {
                mSource = value;
                Relink();
            }
        }

        /// <summary>
        /// Draining isn't supported.
        /// </summary>
        public long Drain()
        {
            throw new Exception("Drain not supported in ContainerPipe class.");
        }

        /// <summary>
        /// Translates an input byte index to an output byte index, through each pipe from first to
        /// last.
        /// </summary>
        /// <param name="inputByteIndex">An index in the input buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateInputByteIndexToOutputByteIndex(int inputByteIndex, bool roundUp)
        {
            if ( mPipes.Count == 0 )
                return inputByteIndex + (roundUp ? 1 : 0);

            int index = inputByteIndex;

            for ( int i = 0; i < mPipes.Count; i++ )
            {
                // Rounding up gives the index after the last byte, so the next pipe is given the
                // last byte itself, as the window walks its pipes.
                index = Translator(mPipes[i]).TranslateInputByteIndexToOutputByteIndex(
                            (roundUp && i > 0) ? index - 1 : index, roundUp);
            }

            return index;
        }

        /// <summary>
        /// Translates an output byte index to an input byte index, through each pipe from last to
        /// first.
        /// </summary>
        /// <param name="outputByteIndex">An index in the output buffer.</param>
        /// <param name="roundUp">Determines how indices which translate to non whole numbers should round.</param>
        public int TranslateOutputByteIndexToInputByteIndex(int outputByteIndex, bool roundUp)
        {
            if ( mPipes.Count == 0 )
                return outputByteIndex + (roundUp ? 1 : 0);

            int index = outputByteIndex;

            for ( int i = mPipes.Count - 1; i >= 0; i-- )
            {
                index = Translator(mPipes[i]).TranslateOutputByteIndexToInputByteIndex(
                            (roundUp && i < mPipes.Count - 1) ? index - 1 : index, roundUp);
            }

            return index;
        }

        /// <summary>
        /// The last pipe's data, or the source's data when the chain is empty.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return mPipes.Count == 0 ? mSource.Data : ((IInput) mPipes[mPipes.Count - 1]).Data;
            }
        }

        /// <summary>
        /// Event thrown when the source or the chain changes.
        /// </summary>
        public event EventHandler InputChanged;

        /// <summary>
        /// Sets a named value.
        /// </summary>
        /// <param name="name">The name of the value to set.</param>
        /// <param name="val">The value to set.</param>
        /// <remarks>Valid names are specified by GetAvailableValues().</remarks>
        public virtual void SetValue(string name, string val)
        {
            switch (name)
            {
                case sDescription:
                    // Parsed whole before anything changes, so a syntax error keeps the old chain.
                    ArrayList pipes = new ArrayList();
                    PipeParser.FromCommandLine(new string[]{val}, pipes);
                    SetPipes(pipes);
                    break;
                default:
                    throw new Exception("ContainerPipe: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets a name value pair.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The value of name.</returns>
        /// <remarks>Valid names are specified by GetAvailableValues().</remarks>
        public virtual string GetValue(string name)
        {
            switch (name)
            {
                case sDescription:
                    return PipeParser.ToCommandLine(mPipes);
                default:
                    throw new Exception("ContainerPipe: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets a description of a name.
        /// </summary>
        /// <param name="name">The name of the value to describe.</param>
        /// <returns>The description of name.</returns>
        public virtual string GetDescription(string name)
        {
            switch (name)
            {
                case sDescription:
                    return "The chain of pipes, in command line form, such as \"[ hexencode reverse ]\".";
                default:
                    throw new Exception("ContainerPipe: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets the default value of a name.
        /// </summary>
        /// <param name="name">The name of the value to get.</param>
        /// <returns>The default value of name.</returns>
        public virtual string GetDefaultValue(string name)
        {
            switch (name)
            {
                case sDescription:
                    return "[ ]";
                default:
                    throw new Exception("ContainerPipe: Invalid name \"" + name + "\".");
            }
        }

        /// <summary>
        /// Gets all names available for get and set.
        /// </summary>
        /// <returns>All names.</returns>
        public virtual IList GetAvailableValues()
        {
            ArrayList result = new ArrayList();

            result.Add(sDescription);

            return result;
        }

        /// <summary>
        /// Replaces the chain with the given pipes and links them to the source.
        /// </summary>
        protected void SetPipes(ArrayList pipes)
        {
            // The old chain is unhooked first, so detaching it raises nothing here.
            if ( mTail != null )
            {
                mTail.InputChanged -= mEventHandler;
                mTail = null;
            }

            if ( mPipes.Count > 0 )
            {
                ((IOutput) mPipes[0]).Source = null;
            }

            mPipes = pipes;
            Relink();
        }

        /// <summary>
        /// Links each pipe's Source to the one before it, the first to this stage's source, and
        /// listens to the end of the chain.
        /// </summary>
        private void Relink()
        {
            IInput tail = mSource;

            foreach ( IOutput pipe in mPipes )
            {
                pipe.Source = tail;
                tail = (IInput) pipe;
            }

            if ( mTail != null )
            {
                mTail.InputChanged -= mEventHandler;
            }

            mTail = tail;

            if ( mTail != null )
            {
                mTail.InputChanged += mEventHandler;
            }

            SourceChanged(this, null);
        }

        private IPipeTranslate Translator(object pipe)
        {
            if ( !(pipe is IPipeTranslate) )
            {
                throw new Exception("ContainerPipe: " + PipeName(pipe) + " can't translate byte indexes.");
            }

            return (IPipeTranslate) pipe;
        }

        private string PipeName(object pipe)
        {
            return pipe is ICreated ? ((ICreated) pipe).GetFactory().GetName() : pipe.ToString();
        }

        private void SourceChanged(object o, System.EventArgs e)
        {
            if ( InputChanged != null )
            {
                // Sent with this stage as sender rather than the pipe at the end of the chain.
                InputChanged(this, e);
            }
        }
    }
}
