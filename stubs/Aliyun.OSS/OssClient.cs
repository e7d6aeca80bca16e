// Stand-in for the Aliyun OSS SDK (Aliyun.OSS.SDK): only the members that AliUploader calls.
// Objects are files under <folder>/<bucket>/<key>; <folder> is the appSetting "OSS.LocalFolder"
// (relative to the program's folder unless absolute), or "oss" beside the running program.
// The endpoint and keys are ignored: nothing is ever contacted.
// A bucket is public-read when its folder holds a file named ".public-read", otherwise private.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace Aliyun.OSS
{
    public class OssClient
    {
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
        }

        private static string BucketFolder(string bucketName)
        {
            string folder = ConfigurationManager.AppSettings["OSS.LocalFolder"];
            if (string.IsNullOrEmpty(folder))
                folder = "oss";
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, bucketName);
        }

        private static string ObjectFile(string bucketName, string key)
        {
            return Path.Combine(BucketFolder(bucketName), key.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        public PutObjectResult PutObject(string bucketName, string key, Stream content, ObjectMetadata metadata)
        {
            string file = ObjectFile(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream output = File.Create(file))
            {
                content.CopyTo(output);
            }
            return new PutObjectResult();
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            using (FileStream input = File.OpenRead(fileToUpload))
            {
                return PutObject(bucketName, key, input, new ObjectMetadata());
            }
        }

        public AccessControlList GetBucketAcl(string bucketName)
        {
            var acl = new AccessControlList();
            if (File.Exists(Path.Combine(BucketFolder(bucketName), ".public-read")))
                acl.Grants.Add(new Grant { Grantee = "AllUsers", Permission = "Read" });
            return acl;
        }

        // A file:// address of the stored object; the expiration is not kept.
        public Uri GeneratePresignedUri(string bucketName, string key, DateTime expiration)
        {
            return new Uri(ObjectFile(bucketName, key));
        }

        // Like OSS, deleting a missing object is not an error.
        public void DeleteObject(string bucketName, string key)
        {
            string file = ObjectFile(bucketName, key);
            if (File.Exists(file))
                File.Delete(file);
        }
    }

    public class ObjectMetadata
    {
        public string ContentType { get; set; }
    }

    public class PutObjectResult
    {
    }

    public class AccessControlList
    {
        public List<Grant> Grants { get; } = new List<Grant>();
    }

    public class Grant
    {
        public string Grantee { get; set; }
        public string Permission { get; set; }
    }
}
