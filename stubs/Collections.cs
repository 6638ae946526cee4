// Stand-in for Unity's Collections package (Unity.Collections): the fixed string the game sends in its NetworkString.
namespace Unity.Collections
{
    public struct FixedString64Bytes
    {
        private readonly string value;

        public FixedString64Bytes(string source)
        {
            value = source;
        }

        public override string ToString() => value ?? "";
    }
}
