/*
 * Declares four field-value kinds: text, number, date and boolean.
 */
namespace Zentevik.Connector;

public enum MemFieldKind { fkText, fkNumber, fkDate, fkBool }
