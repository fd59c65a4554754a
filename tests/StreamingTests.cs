/*
 * Builds streaming resources on disk and plays a scenario that can only succeed if they are read.
 * encrypted writes encrypted path and text indexes, and splits each file into chunk files named by
 * a hash. The editor test writes the same files plain under the project instead. play then starts
 * with a decoy scenario in Resources and checks the streamed page, the image layer and the BGM
 * length. The other tests delete chunks, shrink maxSize or add a search path, then check what
 * ANDownloader.StreamingDatas and ANStorage hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ANovel;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// Resources from the streaming folder: the script comes from textdata (Resources holds a decoy),
/// the image "sbg" and the sound "sbgm" (2000 samples) exist only there.
/// </summary>
public class StreamingTests
{
    /// <summary>
    /// Uses both streamed resources, so play can check the image line and the BGM length along with
    /// the page text.
    /// </summary>
    const string Script = "[init_message][bgm storage=sbgm][image storage=sbg layer=0 visible=true]\n[disp_message]\nstreamed page\n";

    [Fact]
    public void EncryptedChunksServeTheScriptImagesAndSounds()
    {
        TestGame game = new TestGame();
        // With 1024-byte chunks, each encrypted file is spread over several .dat files.
        encrypted(Script, files(), 1024);
        play(game, "tex=MainTex:sbg pos=(0,0) size=(640,360)", 2000);
    }

    [Fact]
    public void TheEditorReadsPlainFilesUnderTheProject()
    {
        TestGame game = new TestGame();
        // Set after the constructor, which resets isEditor to false.
        Application.isEditor = true;
        // Plain files here need no path.txt or textdata.txt.
        string dir = game.folder + "/ANovel/StreamingResource/ANovel";
        foreach (KeyValuePair<string, byte[]> f in files())
        {
            write(dir + "/data/" + f.Key, f.Value);
        }
        write(dir + "/scenario/first.ks", Encoding.UTF8.GetBytes(Script));
        play(game, "tex=MainTex:sbg pos=(0,0) size=(640,360)", 2000);
    }

    [Fact]
    public void AMissingChunkEndsThatDownload()
    {
        TestGame game = new TestGame();
        encrypted(Script, files(), 1024);
        // sbgは最初のchunkがない、sbgmは4つのうち2つ目がない(1024 byte = 483 samples)
        File.Delete(chunk("/data/sbg.png", 0));
        File.Delete(chunk("/data/sbgm.wav", 1));
        // Without sbg's first chunk no texture is made, so the layer shows "-" at size (2,2). sbgm
        // keeps only its first chunk, 483 samples.
        play(game, "tex=- pos=(0,0) size=(2,2)", 483);
        // The failed download leaves no entry for sbg, while sbgm keeps an entry with the 1024
        // bytes it received.
        Assert.False(ANDownloader.StreamingDatas.ContainsKey("sbg"));
        Assert.Equal(1024, ANDownloader.StreamingDatas["sbgm"].size);
    }

    [Fact]
    public void PastMaxSizeOnlyUncountedEntriesAreEvicted()
    {
        TestGame game = new TestGame();
        // The limit is smaller than one image, so every entry not in use is over it.
        ANSystemConfig.maxSize = 0.00005f;   // 50 byte, each image is 64
        Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
        images["sa.png"] = png(100, 100);
        images["sb.png"] = png(200, 200);
        encrypted("[init_message]\n[disp_message]\npage\n[image storage=sa layer=0 visible=true]a\n"
            + "[image storage=sb layer=0 visible=true]b\nc\nd\ne\nf\ng\nh\n", images, 1024);
        // "decoy" is written to Resources, but the script from textdata is the one that plays.
        game.start("decoy").run(60);
        game.click(60);
        // saは表示中、sbは先読み済み: どちらも使用数1で残る
        Assert.True(ANDownloader.StreamingDatas.ContainsKey("sa") && ANDownloader.StreamingDatas.ContainsKey("sb"));
        // The next click ends the page that showed sa.
        game.click(60);
        // ページが終わってsaの使用数は0
        Assert.False(ANDownloader.StreamingDatas.ContainsKey("sa"));
        Assert.True(ANDownloader.StreamingDatas.ContainsKey("sb") && ANDownloader.StreamingDatas.ContainsKey("first"));
        // Once sa is gone, allSize counts only sb.
        Assert.Equal(64f, StreamingData.allSize);
        Assert.Contains("tex=MainTex:sb pos=(0,0) size=(200,200)", game.line("Layers/fore0"));
    }

    [Fact]
    public void AnAddedSearchPathFindsItsFilesUntilItIsRemoved()
    {
        TestGame game = new TestGame();
        write(game.data + "/extra/only.txt", Encoding.UTF8.GetBytes("found"));
        // The path is relative to the data folder.
        ANStorage.addAutoPath("extra/");
        Assert.Equal("found", ANStorage.getTextData("only"));
        ANStorage.removeAutoPath("extra/");
        // Once the path is removed, text lookups return an empty string and byte lookups return
        // null.
        Assert.Equal(string.Empty, ANStorage.getTextData("only"));
        Assert.Null(ANStorage.getBytesData("only"));
    }

    // fore0: the image layer's picture, samples: the BGM's length
    static void play(TestGame game, string fore0, int samples)
    {
        // 120 frames allow time for the downloads and the first page.
        game.start("decoy").run(120);
        Assert.Contains("| streamed page", game.picture);
        Assert.StartsWith("Layers/fore0 " + fore0, game.line("Layers/fore0"));
        Assert.Contains("clip=sbgm pos=", game.picture);
        // The sample count shows the clip was built from the streamed wav.
        Assert.Contains("/" + samples + " volume=1 loop playing", game.picture);
    }

    static Dictionary<string, byte[]> files()
    {
        Dictionary<string, byte[]> f = new Dictionary<string, byte[]>();
        f["sbg.png"] = png(640, 360);
        f["sbgm.wav"] = wav(2000);
        return f;
    }

    // 暗号化したpath.txt、textdata.txt(シナリオfirst)、ファイルはchunk byteずつの.dat
    static void encrypted(string script, Dictionary<string, byte[]> files, int chunk)
    {
        Dictionary<string, string> paths = new Dictionary<string, string>();
        paths["first"] = "/scenario/first.ks";
        foreach (KeyValuePair<string, byte[]> f in files)
        {
            // The key drops the extension: "sbg.png" becomes "sbg", found at "/data/sbg.png".
            string path = paths[Path.GetFileNameWithoutExtension(f.Key)] = "/data/" + f.Key;
            byte[] enc = ANEncryption.Encrypt(f.Value);
            // Chunk n starts at n * chunk and the last one may be shorter; e.g. 2500 bytes in
            // 1024-byte chunks gives 1024, 1024 and 452.
            for (int n = 0; n * chunk < enc.Length; n++)
            {
                byte[] part = new byte[Math.Min(chunk, enc.Length - n * chunk)];
                Array.Copy(enc, n * chunk, part, 0, part.Length);
                // Written as StreamingTests.chunk because the parameter chunk hides the method.
                write(StreamingTests.chunk(path, n), part);
            }
        }
        Dictionary<string, string> texts = new Dictionary<string, string>();
        texts["first"] = script;
        // Both indexes are JSON, encoded as UTF-8 and encrypted whole, not in chunks.
        write(Application.streamingAssetsPath + "/path.txt", ANEncryption.Encrypt(Encoding.UTF8.GetBytes(JsonMapper.ToJson(paths))));
        write(Application.streamingAssetsPath + "/textdata.txt", ANEncryption.Encrypt(Encoding.UTF8.GetBytes(JsonMapper.ToJson(texts))));
    }

    static string chunk(string path, int n)
    {
        // E.g. chunk 1 of "/data/sbgm.wav" is named by the hash of "/data/sbgm.wav-1".
        string md5 = ANEncryption.GetMD5Hash(path + "-" + n);
        // The first hash character is the subfolder and the rest is the file name.
        return Application.streamingAssetsPath + "/ANovel/" + md5[0] + "/" + md5.Substring(1) + ".dat";
    }

    static void write(string file, byte[] bytes)
    {
        // Creates the nested folders first, since WriteAllBytes does not.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
    }

    // LoadImageが読むIHDRまでのPNG
    static byte[] png(int w, int h)
    {
        // 33 bytes, all zero except the header and the size fields.
        byte[] b = new byte[33];
        new byte[] { 0x89, 0x50, 0x4e, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(b, 0);
        // Width and height are stored high byte first in bytes 18–19 and 22–23, so each fits up to
        // 65535.
        b[18] = (byte)(w >> 8); b[19] = (byte)w; b[22] = (byte)(h >> 8); b[23] = (byte)h;
        return b;
    }

    // 無音、モノラル8000HzのPCM16 wav、dataの前に奇数長(5 byte)のLIST chunk
    static byte[] wav(int samples)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        bw.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size covers everything after it: 8 for WAVEfmt, 20 for the fmt values, 8 + 6
        // for LIST, 8 for the data header, which makes 50, plus 2 bytes per sample.
        bw.Write(50 + samples * 2);
        bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // The first value, 16, is the fmt chunk's length and matches the four values written after
        // it.
        foreach (int i in new int[] { 16, 0x10001, 8000, 16000, 0x100002 })
        {
            bw.Write(i);
        }
        bw.Write(Encoding.ASCII.GetBytes("LIST"));
        bw.Write(5);
        // An odd-length RIFF chunk is followed by a pad byte, so a reader must skip six bytes to
        // reach data.
        bw.Write(new byte[6]);
        bw.Write(Encoding.ASCII.GetBytes("data"));
        // The data size is 2 bytes per sample, and the zero bytes make the sound silent.
        bw.Write(samples * 2);
        bw.Write(new byte[samples * 2]);
        return ms.ToArray();
    }
}
