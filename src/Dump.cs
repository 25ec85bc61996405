/*
 * Converts text to and from base64 of gzip-compressed UTF-8 bytes, the format used by level files
 * and the block cache. It also writes the editor board out as a level file. DumpLevel turns the
 * board's blocks, their flat vertex data and their marker children into a BlockJSON and saves it
 * through CompressOut.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;
using System.Collections.Generic;

public class Dump : MonoBehaviour {

    public static byte[] CompressOutByte(byte[] rawByte) {
        using (MemoryStream ms = new MemoryStream()) {
            using (ICSharpCode.SharpZipLib.GZip.GZipOutputStream gzoStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(ms)) {
                gzoStream.SetLevel(9); // Lets modify compression level of the stream
                gzoStream.Write(rawByte, 0, rawByte.Length);
            }
            // The gzip stream is disposed before ToArray, so the gzip trailer has already been
            // written into ms.
            return ms.ToArray();
        }
    }

    public static byte[] CompressInByte(byte[] gzipArray) {
        using (ICSharpCode.SharpZipLib.GZip.GZipInputStream gzIStream = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(new MemoryStream(gzipArray))) {
            byte[] buff = new byte[4096];
            using (MemoryStream ms = new MemoryStream()) {
                int length = 0;
                // Reads in 4096-byte chunks until Read returns 0, appending each chunk to ms.
                do {
                    length = gzIStream.Read(buff, 0, 4096);
                    if (length > 0) {
                        ms.Write(buff, 0, length);
                    }
                }
                while (length > 0);
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Decodes base64String and decompresses the result to UTF-8 text. When base64String is null or
    /// empty, the gzipArray argument is decompressed instead, so one of the two must carry data.
    /// </summary>
    public static string CompressIn(string base64String, byte[] gzipArray = null) {
        if (!string.IsNullOrEmpty(base64String)) {
            gzipArray = Convert.FromBase64String(base64String);
        }
        return Encoding.UTF8.GetString(CompressInByte(gzipArray));
    }

    public static string CompressOut(string clearText) {
        return Convert.ToBase64String(CompressOutByte(Encoding.UTF8.GetBytes(clearText)));
    }

    /// <summary>
    /// The editor's dump button: writes the board as the developer level file. Blocks are saved as
    /// in DumpCurrentBlockCache; the pattern's vertices and middle points come from the blocks' own
    /// vertex data and markers.
    /// </summary>
    public void DumpLevel() {
        Transform board = GameObject.Find("BlockLogic").transform;
        BlockJSON level = new BlockJSON();
        level.blocks = new List<TransformJSON>();
        level.data = new List<VertexModelJSON>();
        level.middlePoints = new List<TransformJSON>();
        level.version = 1;
        foreach (Transform block in board) {
            // Only layer-0 children, the ones SpawnBlock creates, are saved as blocks.
            if (block.gameObject.layer != 0) {
                continue;
            }
            level.blocks.Add(new TransformJSON(block, board, block.name));
            Transform flat = block.GetChild(0);
            foreach (VertexModel vertex in flat.GetComponent<BlockDataHolder>().data) {
                // Vertex positions are stored board-local: they go from flat-local to world space,
                // then from world space to board space.
                VertexModelJSON vertexJson = new VertexModelJSON(new VertexModel(board.InverseTransformPoint(flat.TransformPoint(vertex.localPosition)), null));
                if (vertex.middlePointRef.HasValue) {
                    // Marker numbers are renumbered to level-wide indexes counted across all
                    // blocks. Example: two markers on the first block and one on the second become
                    // 0, 1 and 2.
                    vertexJson.middlePointRef = level.middlePoints.Count;
                    level.middlePoints.Add(new TransformJSON(flat.GetChild(vertex.middlePointRef.Value), board, level.middlePoints.Count.ToString()));
                }
                level.data.Add(vertexJson);
            }
        }
        // LevelLoader reads from this same path when levelLocation is Dev.
        string path = Application.persistentDataPath + "/DEV/" + GameFramework.lastSet.Value + "/";
        Directory.CreateDirectory(path);
        File.WriteAllText(path + GameFramework.lastLevel.Value + ".json", CompressOut(MetadataDB.jsonWriter.Write(level)));
    }

}
