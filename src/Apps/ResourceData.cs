/*
 * Holds a resource's name, file name and audio flag, with the file's lowercased extension worked
 * out once at construction.
 */
using System;
using System.IO;

namespace melnolin.Wpf.Apps
{
  class ResourceData {
    public string ResourceName { get; set; }
    public string FileName { get; set; }
    public string Extension { get; set; }
    public bool IsAudio { get; set; }

    public ResourceData(string resourceName, string fileName, bool isAudio) {
      ResourceName = resourceName;
      FileName = fileName;
      IsAudio = isAudio;
      // Keeps the leading dot, so "Song.MP3" gives ".mp3".
      Extension = Path.GetExtension(fileName).ToLower();
    }
  }
}
