// TerrainConfig.cs and TerrainBlock.cs import this namespace; nothing of theirs lives in it.
namespace TerrainCr
{
}
