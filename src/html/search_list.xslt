<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<xsl:for-each select="list/item">
<div id="searchMenuElem{@id}" class="listItem"><a href="search.html?rid={@id}"><xsl:value-of select="."/></a></div>
</xsl:for-each>
</xsl:template>
</xsl:stylesheet>
