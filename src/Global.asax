<%@ Application Inherits="LunchCommand.LcApplication" Language="C#" %>
