/*
 * Exercises XmlSerializableObject through two small subclasses. Sample round-trips through a file,
 * a stream and an XML string, while Unwritable makes serialization fail. The tests also pin down
 * the Serializing and Serialized events. Both are raised around a failed write, exceptions thrown
 * by handlers do not stop a save, and disposing the object through IDisposable removes its
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ornithopter.Common;
using Xunit;

namespace WperHelper.Tests
{
    public class Sample : XmlSerializableObject
    {
        public string Name { get; set; }

        public int Count { get; set; }
    }

    public class Unwritable : XmlSerializableObject
    {
        public string Name
        {
            // Throws on read so the serializer fails partway through a save. The empty setter
            // keeps the property read-write, which XmlSerializer needs before it includes a
            // property at all.
            get { throw new InvalidOperationException(); }
            set { }
        }
    }

    public class OrnithopterCommonTests
    {
        [Fact]
        public void SavedObjectLoadsBackEqualFromFileStreamAndText()
        {
            // A non-ASCII name checks that text survives every path with its encoding.
            Sample sample = new Sample { Name = "机型", Count = 3 };
            string path = Path.GetTempFileName();
            try
            {
                sample.SaveToFile(path);
                Sample fromFile = XmlSerializableObject.LoadFromFile<Sample>(path);
                MemoryStream stream = new MemoryStream();
                sample.SaveToStream(stream);
                // Saving leaves the stream positioned at its end, so loading without the rewind
                // would find nothing.
                stream.Position = 0;
                Sample fromStream = XmlSerializableObject.LoadFromStream<Sample>(stream);
                Sample fromText = XmlSerializableObject.LoadFromXmlText<Sample>(sample.GenerateXmlText());

                foreach (Sample loaded in new[] { fromFile, fromStream, fromText })
                {
                    Assert.Equal("机型", loaded.Name);
                    Assert.Equal(3, loaded.Count);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EventsAreRaisedAroundAFailedWriteAndAThrowingHandlerDoesNotStopTheSave()
        {
            List<string> raised = new List<string>();
            Unwritable unwritable = new Unwritable();
            unwritable.Serializing += (s, e) => raised.Add("Serializing");
            unwritable.Serialized += (s, e) => raised.Add("Serialized");
            Assert.ThrowsAny<Exception>(() => unwritable.GenerateXmlText());
            // Serialized is raised even though the write threw, and only after Serializing.
            Assert.Equal(new[] { "Serializing", "Serialized" }, raised);

            Sample sample = new Sample { Name = "a" };
            sample.Serializing += (s, e) => { throw new InvalidOperationException(); };
            sample.Serialized += (s, e) => { throw new InvalidOperationException(); };
            // Both handlers throw, yet the save and the load still succeed.
            Assert.Equal("a", XmlSerializableObject.LoadFromXmlText<Sample>(sample.GenerateXmlText()).Name);
        }

        [Fact]
        public void DisposingThroughIDisposableReleasesTheListeners()
        {
            List<string> raised = new List<string>();
            Sample sample = new Sample { Name = "a" };
            sample.Serialized += (s, e) => raised.Add("Serialized");
            // The cast makes the using block call Dispose through the interface. After that, the
            // Serialized handler added above must not fire.
            using ((IDisposable)sample)
            {
            }
            sample.GenerateXmlText();
            Assert.Empty(raised);
        }
    }
}
