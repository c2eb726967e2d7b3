<%@ WebService Language="C#" Class="evsaRa.evsaRa" %>
