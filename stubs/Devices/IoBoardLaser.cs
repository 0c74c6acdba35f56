// Stand-in for a laser wired to the host's IO board (shared part of the fakes behind the board): it runs in the same
// process as the board stand-in, watches the outputs a driver writes on the board's unit and sets the inputs its kind
// of laser answers with.
using System;
using AuroraIO;

namespace Devices
{
    public abstract class IoBoardLaser : IDisposable
    {
        private readonly IOUnit _unit;
        private bool _fault, _warning;

        protected IoBoardLaser(IOUnit unit)
        {
            _unit = unit;
            _unit.OutputChanged += OnOutputChanged;
            Answer();
        }

        /// <summary>A laser fault: the laser raises its error line and gives no ready answer.</summary>
        public bool Fault { get => _fault; set { _fault = value; Answer(); } }

        /// <summary>The laser's warning line.</summary>
        public bool Warning { get => _warning; set { _warning = value; Answer(); } }

        /// <summary>Sets the inputs from the outputs the driver wrote and from the laser's own state.</summary>
        protected abstract void Answer();

        protected bool Out(Enum bit) => _unit.GetOutput(Convert.ToInt32(bit));

        protected void In(Enum bit, bool value) => _unit.SetInput(Convert.ToInt32(bit), value);

        private void OnOutputChanged(int bit, bool value) => Answer();

        public void Dispose() => _unit.OutputChanged -= OnOutputChanged;
    }
}
