/*
 * Signature of a handler that receives a newly opened connection.
 */
namespace Shared.Base.Stream.Interfaces;

public delegate void ConnectionOpenDelegate(ICommunication communication);
