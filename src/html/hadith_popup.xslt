<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<div class="hadithText"><xsl:value-of select="hadiths/hadith/text" disable-output-escaping="yes"/></div>
</xsl:template>
</xsl:stylesheet>
