// Stand-in for UnityEngine.AsyncOperation (Unity engine): a level load or request that completes in a later frame.
namespace UnityEngine {
	public class AsyncOperation : YieldInstruction {
		internal bool m_Done;

		public virtual bool isDone { get { return m_Done; } }
		public virtual float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
