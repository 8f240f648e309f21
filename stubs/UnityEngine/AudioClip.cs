// Stand-in for UnityEngine.AudioClip (Unity engine): a silent clip with a length.
namespace UnityEngine {
	public sealed class AudioClip : Object {
		// Length of the blank clips Resources gives.
		internal const float DefaultLength = 1f;
		internal float m_Length = DefaultLength;

		public float length { get { return m_Length; } }
		public int samples { get { return (int)(m_Length * frequency); } }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public bool isReadyToPlay { get { return true; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) {
			return new AudioClip { name = name, channels = channels, frequency = frequency, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
		public bool GetData(float[] data, int offsetSamples) { return true; }
		public bool SetData(float[] data, int offsetSamples) { return true; }
	}
}
