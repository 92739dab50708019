namespace BridgeDotNet.Common {
}
