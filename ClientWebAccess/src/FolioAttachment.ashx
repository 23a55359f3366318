<%@ WebHandler Language="C#" Class="ClientWebAccess.FolioAttachment" %>
