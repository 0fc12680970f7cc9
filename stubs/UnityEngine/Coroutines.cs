// Stand-in for UnityEngine coroutine types: yield instructions, the Coroutine handle, AsyncOperation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	internal interface IAsyncWait {
		bool Done { get; }
		void Block();
	}

	public class AsyncOperation : YieldInstruction, IAsyncWait {
		/// <summary>
		/// Done at once in this stub; in Unity, isDone and progress follow the running operation.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		bool IAsyncWait.Done { get { return isDone; } }
		void IAsyncWait.Block() { }
	}

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { None, NextFrame, Time, EndOfFrame, Routine, Async }
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
		internal bool done;
		internal Wait wait;
		internal int waitFrame;
		internal double waitUntil;
		internal Coroutine waitRoutine;
		internal IAsyncWait waitAsync;
		internal Coroutine() { }
	}
}
