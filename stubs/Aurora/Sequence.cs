// Stand-in for the host program's sequence engine (namespace Aurora.Api): a graph of actions and decisions built
// with SequenceBuilder and run on its own thread from Init until it reaches Final or is stopped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aurora.Api.Manager;

namespace Aurora.Api
{
    public enum LogLevel { Debug, Info, Warning, Error }

    public class SequenceActionResult
    {
        public bool IsOk { get; set; }
    }

    public static class SequenceAction
    {
        public static SequenceActionResult Ok() => new SequenceActionResult { IsOk = true };
    }

    public delegate SequenceActionResult SequenceActionHandler(SequenceContext context, string id, SequenceActionResult param);

    public delegate string SequenceDecisionHandler(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param);

    public class SequenceContext
    {
        internal SequenceContext(IDeviceManager devices) { Devices = devices; }

        public IDeviceManager Devices { get; }
        public bool Stopped { get; internal set; }
    }

    /// <summary>A node of the graph; a > b adds the edge a→b to the chain that Flows registers.</summary>
    public class SequenceNode
    {
        internal SequenceNode(string id) { Id = id; }

        public string Id { get; }
        internal SequenceActionHandler Action;
        internal SequenceDecisionHandler Decision;
        internal readonly List<string> Next = new List<string>();

        public static SequenceChain operator >(SequenceNode a, SequenceNode b) => new SequenceChain(a) > b;
        public static SequenceChain operator <(SequenceNode a, SequenceNode b) => throw new NotSupportedException();
    }

    public class SequenceChain
    {
        internal readonly List<SequenceNode> Nodes = new List<SequenceNode>();

        internal SequenceChain(SequenceNode first) { Nodes.Add(first); }

        public static SequenceChain operator >(SequenceChain chain, SequenceNode next)
        {
            chain.Nodes.Add(next);
            return chain;
        }

        public static SequenceChain operator <(SequenceChain chain, SequenceNode next) => throw new NotSupportedException();
    }

    public interface ISequence
    {
        void Start();
        void Stop();
        bool IsRunning { get; }
    }

    public class SequenceBuilder
    {
        private readonly Dictionary<string, SequenceNode> _nodes = new Dictionary<string, SequenceNode>();
        private Action<SequenceContext> _onStopped;
        private Action<SequenceContext, string> _onForceError;

        public SequenceBuilder(int timeoutMs, bool loop, LogLevel logLevel)
        {
            Init = Node("#INIT#");
            Final = Node("#FINAL#");
        }

        public SequenceNode Init { get; }
        public SequenceNode Final { get; }
        public SequenceNode this[string id] => _nodes[id];

        private SequenceNode Node(string id)
        {
            if (!_nodes.TryGetValue(id, out var node)) _nodes[id] = node = new SequenceNode(id);
            return node;
        }

        public void AddAction(string id, SequenceActionHandler action) { Node(id).Action = action; }

        public void AddDecision(string id, SequenceDecisionHandler decision) { Node(id).Decision = decision; }

        public void Flows(SequenceChain chain)
        {
            for (int i = 0; i + 1 < chain.Nodes.Count; i++)
                if (!chain.Nodes[i].Next.Contains(chain.Nodes[i + 1].Id)) chain.Nodes[i].Next.Add(chain.Nodes[i + 1].Id);
        }

        public void OnStopped(Action<SequenceContext> handler) { _onStopped = handler; }

        public void OnForceError(Action<SequenceContext, string> handler) { _onForceError = handler; }

        /// <summary>Makes the runnable sequence over the host's devices.</summary>
        public ISequence Build(IDeviceManager devices) => new Sequence(this, devices);

        private class Sequence : ISequence
        {
            private readonly SequenceBuilder _builder;
            private readonly SequenceContext _context;
            private Thread _thread;

            public Sequence(SequenceBuilder builder, IDeviceManager devices)
            {
                _builder = builder;
                _context = new SequenceContext(devices);
            }

            public bool IsRunning => _thread != null && _thread.IsAlive;

            public void Start()
            {
                _context.Stopped = false;
                _thread = new Thread(Run) { IsBackground = true, Name = "Sequence" };
                _thread.Start();
            }

            public void Stop()
            {
                _context.Stopped = true;
                _thread?.Join(10000);
            }

            private void Run()
            {
                var node = _builder.Init;
                var result = SequenceAction.Ok();
                try
                {
                    while (node != _builder.Final)
                    {
                        string next;
                        if (node.Decision != null)
                            next = node.Decision(_context, node.Id, node.Next, result);
                        else
                        {
                            if (node.Action != null) result = node.Action(_context, node.Id, result);
                            next = node.Next.FirstOrDefault();
                        }
                        if (_context.Stopped || next == null) break;
                        node = _builder._nodes[next];
                    }
                }
                catch (Exception ex)
                {
                    _builder._onForceError?.Invoke(_context, ex.Message);
                }
                _builder._onStopped?.Invoke(_context);
            }
        }
    }
}
