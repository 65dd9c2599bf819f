/*
 * Tests four utility types: a stream that writes a format header and hides it, a data stream whose
 * byte order and alignment are fixed at construction, a priority queue, and a trie walked in
 * pre-order. Each test builds its object in memory, drives it with a few calls, and checks the
 * exact bytes, values or event order that come out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using Obtanix.Sid;
using Obtanix.Utility;

namespace Obtanix.Tests.Utility
{
    public class UtilityTests
    {
        [Test]
        public void FormattedStreamHidesItsHeader()
        {
            MemoryStream file = new MemoryStream();
            // The header for DataLog version 7 is not counted, so after three payload bytes Length
            // is 3.
            FormattedStream written = new FormattedStream(file, FormattedStream.FormatTypes.DataLog, 7);
            written.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.AreEqual(3, written.Length);

            // Rewinding the underlying stream lets the reading constructor parse the header from
            // offset zero; without it, reading would start after the payload.
            file.Position = 0;
            FormattedStream read = new FormattedStream(file);
            Assert.AreEqual(FormattedStream.FormatTypes.DataLog, read.FormatType);
            Assert.AreEqual(7, read.Version);
            Assert.AreEqual(0, read.Position);
            // Position is relative to the payload, so position 2 returns the third written byte,
            // 3, and not a header byte.
            read.Position = 2;
            Assert.AreEqual(3, read.ReadByte());
            // The two enum names compare equal, so they stand for one format value.
            Assert.AreEqual(FormattedStream.FormatTypes.GZipCompression, FormattedStream.FormatTypes.GZip_Zip);

            // A two-byte stream with other leading bytes is not detected as GZipCompression.
            Assert.AreNotEqual(FormattedStream.FormatTypes.GZipCompression, new FormattedStream(new MemoryStream(new byte[] { 60, 63 })).FormatType);
        }

        [Test]
        public void DataStreamByteOrderAndAlignment()
        {
            // With both flags false, the expected bytes show big-endian order and alignment to
            // each value's size: three zero pad bytes follow the single byte, so the 32-bit value
            // starts at offset 4.
            MemoryDataStream packet = new MemoryDataStream(false, false);
            packet.WriteUInt8(0xF5);
            packet.WriteUInt32(0x01020304);
            Assert.AreEqual(new byte[] { 0xF5, 0, 0, 0, 1, 2, 3, 4 }, packet.EncodedData);

            // With both flags true, there is no padding and the order is little-endian, so 0x0102
            // follows 0xF5 directly as 2, 1.
            MemoryDataStream packed = new MemoryDataStream(true, true);
            packed.WriteUInt8(0xF5);
            packed.WriteUInt16(0x0102);
            Assert.AreEqual(new byte[] { 0xF5, 2, 1 }, packed.EncodedData);
            packed.Position = 1;
            Assert.AreEqual(0x0102, packed.ReadUInt16());
            // The 16-bit read from position 1 leaves the position at 3, the end of the data, so
            // one more byte throws.
            Assert.Throws<EndOfStreamException>(() => packed.ReadUInt8());
        }

        [Test]
        public void PriorityQueueServesLowestNumberFirstThenInOrder()
        {
            PriorityQueue<string> queue = new PriorityQueue<string>();
            queue.Enqueue("b", 250);
            queue.Enqueue("a", 10);
            queue.Enqueue("c", 250);
            queue.Enqueue("d", 250);
            // Remove reports whether the item was present; an absent item gives false and leaves
            // the queue as it was.
            Assert.IsTrue(queue.Remove("c"));
            Assert.IsFalse(queue.Remove("x"));
            // Priority 10 comes before 250, and equal priorities keep their insertion order: b
            // comes before d once c is gone.
            Assert.AreEqual(new[] { "a", "b", "d" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }

        [Test]
        public void TrieVisitsNamesByLevel()
        {
            Trie<int> trie = new Trie<int>();
            trie.Add(new[] { "Pump", "Speed" }, 1);
            trie.Add(new[] { "Top" }, 2);
            trie.Add(new[] { "Pump", "Valve", "Open" }, 3);
            trie.Add(new[] { "Pump", "Gain" }, 4);
            List<string> events = new List<string>();
            // The callbacks run on entering a branch, on each value and on leaving the branch.
            // Children keep their insertion order, so Valve's subtree sits between Speed and Gain.
            trie.TraversePreOrder(key => events.Add("<" + key), (key, value) => events.Add(key + "=" + value), key => events.Add(key + ">"));
            Assert.AreEqual(new[] { "<Pump", "Speed=1", "<Valve", "Open=3", "Valve>", "Gain=4", "Pump>", "Top=2" }, events);
            // A path that already holds a value cannot be added again.
            Assert.Throws<ArgumentException>(() => trie.Add(new[] { "Top" }, 5));
        }
    }
}
