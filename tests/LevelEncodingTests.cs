/*
 * Round-trips a BlockJSON level through JsonFx's writer, Dump.CompressOut, Dump.CompressIn and
 * JsonReader. It then checks that plain text is rejected by both the decoder and the reader.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using JsonFx.Serialization;
using Xunit;

public class LevelEncodingTests {
	[Fact]
	public void LevelInTheGameEncodingReadsBackAndOtherTextThrows () {
		var writer = new JsonWriter (new DataWriterSettings () { PrettyPrint = false });
		var level = new BlockJSON {
			blocks = new List<TransformJSON> { new TransformJSON { name = "3", x = 1.5f, y = -0.25f, zRot = 0.7071068f, wRot = 0.7071068f } },
			data = new List<VertexModelJSON> { new VertexModelJSON { x = -1f, y = 0.5f }, new VertexModelJSON { x = 0f, y = 0.5f, middlePointRef = 0 } },
			middlePoints = new List<TransformJSON> { new TransformJSON { name = "0", y = 0.5f, yRot = 0.7071068f, wRot = 0.7071068f } },
			version = 1
		};

		// The order matters: compress after writing JSON, and decompress before reading it.
		BlockJSON read = new JsonReader ().Read<BlockJSON> (Dump.CompressIn (Dump.CompressOut (writer.Write (level))));

		Assert.Equal ("3", read.blocks[0].name);
		Assert.Equal (1.5f, read.blocks[0].x);
		Assert.Equal (0.7071068f, read.blocks[0].zRot);
		// A vertex without middlePointRef reads back as null, while one set to 0 stays 0. Index 0
		// therefore stays apart from "no middle point".
		Assert.Null (read.data[0].middlePointRef);
		Assert.Equal (0, read.data[1].middlePointRef);
		Assert.Equal (0.5f, read.middlePoints[0].y);
		// ThrowsAny passes on any exception type, since only rejection is checked.
		Assert.ThrowsAny<Exception> (() => Dump.CompressIn ("not a level"));
		Assert.ThrowsAny<Exception> (() => new JsonReader ().Read<BlockJSON> ("not a level"));
	}
}
