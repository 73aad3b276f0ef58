/*
 * Plain data holder pairing a name with file, recording tag and folder type values.
 */
using System;
using DAction360D.Common;

namespace DAction360D.Models
{
    class Category
    {
        public string Name { get; set; }

        public FileType Type { get; set; }

        public RecType Tag { get; set; }

        public FolderType FolderType { get; set; }
    }
}
