/*
 * Lets Netcode send text as raw bytes by storing it in a fixed 64-byte string. Implicit
 * conversions let it be assigned and compared like an ordinary string.
 */
using Unity.Collections;
using Unity.Netcode;

public struct NetworkString : INetworkSerializeByMemcpy {
    private ForceNetworkSerializeByMemcpy<FixedString64Bytes> _info;

    public void NetworkSerialize<T>(BufferSerializer<T> serializer)
        where T : IReaderWriter {
        serializer.SerializeValue(ref _info);
    }

    public override string ToString() {
        return _info.Value.ToString();
    }

    public static implicit operator string(NetworkString s) {
        return s.ToString();
    }

    public static implicit operator NetworkString(string s) {
        return new NetworkString {_info = new FixedString64Bytes(s)};
    }
}
