using Xunit;

// The engine, PhotonNetwork and CrossSceneStaticInfo are static: tests run one at a time, each from HostGame.Setup()
[assembly: CollectionBehavior(DisableTestParallelization = true)]
