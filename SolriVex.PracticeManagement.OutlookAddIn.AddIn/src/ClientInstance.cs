// The add-in's name for 023's ClientInstanceBroker (the client loaded in its own application domain for a server):
// the same constructors and members.
global using ClientInstance = SolriVex.PracticeManagement.OutlookAddIn.Common.ClientInstanceBroker;
