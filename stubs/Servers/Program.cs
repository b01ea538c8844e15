// Runs a stand-in server on this machine until Enter is pressed:
//   lastfm <prefix> <shared secret> <user name>   the Last.fm web API and its authorisation page
//   s3 <prefix>                                   an S3 endpoint
using System;
using Stubs;

using IDisposable server = args[0] == "s3" ? new S3Server(args[1]) : new LastFmServer(args[1], args[2], args[3]);
Console.WriteLine($"{args[0]} stand-in on {args[1]}; press Enter to stop.");
Console.ReadLine();
