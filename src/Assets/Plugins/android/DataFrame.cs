// One binary message of the PvP plugin (PvpPlugin.onDataRecv / sendData).
public class DataFrame {
	private byte[] _buffer;

	public DataFrame(byte[] buffer) {
		_buffer = buffer ?? new byte[0];
	}

	public byte[] getBuffer() {
		return _buffer;
	}
}
