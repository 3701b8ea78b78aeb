/*
 * Checks that NetworkUtils' value encodings read back as written and that SyncTransform copies its
 * target's position. Each test starts from the fresh world TestWorld builds.
 */
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// The network library's own parts: NetworkUtils' encodings read back as written, and SyncTransform.
/// </summary>
public class NetworkTests : TestWorld
{
    [Fact]
    public void QuantizedVectorsTakeTheQuantizedValues()
    {
        // 0.1 * 1024 = 102.4 and -2.3 * 1024 = -2355.2, so the asserts expect each component
        // snapped to a multiple of 1/1024, giving 102/1024 and -2355/1024.
        var flat = new Vector2(0.1f, -2.3f);
        var vector = new Vector3(0.1f, -2.3f, 7.77f);

        // The asserts read these same locals, so Quantize is expected to change the vectors in
        // place rather than return new ones.
        flat.Quantize();
        vector.Quantize();

        Assert.Equal(new Vector2(102 / 1024f, -2355 / 1024f), flat);
        Assert.Equal(new Vector3(102 / 1024f, -2355 / 1024f, 7956 / 1024f), vector);
    }

    [Fact]
    public void BitsReadBackWhateverTheirSize()
    {
        // The values range from single digits up to uint.MaxValue, with 2097151 and 2097152 next
        // to each other, so values of different sizes share one buffer.
        var values = new[] { 5u, 3000u, 2097151u, 2097152u, 300000000u, uint.MaxValue };
        var writer = new NetDataWriter();
        foreach (var value in values)
        {
            writer.PutBits(value);
        }

        var reader = new NetDataReader(writer);
        foreach (var value in values)
        {
            Assert.Equal(value, reader.GetBits());
        }
        // EndOfData shows the reader used up exactly the bytes the writer produced, with nothing
        // missing and nothing left over.
        Assert.True(reader.EndOfData);
    }

    [Fact]
    public void SyncTransformStartsWithoutATargetAndFollowsOneGivenLater()
    {
        var sync = new GameObject("Model").AddComponent<SyncTransform>();
        // Running a frame with no target must not throw; Exceptions, checked below, would hold any
        // exception the engine logged.
        Run(0.1f);
        var target = new GameObject("Body").transform;
        target.position = new Vector3(1, 2, 3);
        sync.target = target;
        // The target is set after the component has already started, so this frame shows that a
        // target given later is still followed.
        Run(0.1f);

        Assert.Empty(Exceptions);
        Assert.Equal(target.position, sync.transform.position);
    }
}
